/*
 * xUnit tests that fix which dep, name and marker EodConvertor.GetFormatName returns for a path
 * alone, for file content written in a chosen code page, and for a protocol code with a convert
 * command. Each test instance gets its own temporary folder, which Dispose removes. Every expected
 * string ends in a space because the marker comes back empty in every case here.
 */
using System;
using System.IO;
using System.Text;
using FormatFinder;
using Xunit;

namespace FormatFinder.Tests
{
    public class EodConvertorTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new class instance per test, so each test writes into a fresh folder and
        /// same-named files from different rows never meet.
        /// </summary>
        private readonly string folder = Directory.CreateTempSubdirectory().FullName;

        public void Dispose()
        {
            // Recursive delete is needed because the folder still holds the files the test wrote;
            // a non-recursive delete would fail on a non-empty directory.
            Directory.Delete(folder, true);
        }

        // Runs the long form on a path that need not exist and gives "dep name marker".
        private static string Format(string path, string potocolCode = null, string convertCommand = null)
        {
            string dep;
            string name;
            string marker;
            // With both optional values null the call behaves like the short form, and since these
            // paths need not exist, only the name can decide.
            new EodConvertor().GetFormatName(path, out dep, out name, out marker, potocolCode, convertCommand);
            return dep + " " + name + " " + marker;
        }

        // Writes the text, without a byte order mark, in the code page a rule reads, then runs
        // the short form on it. EodConvertor is created first: it registers code pages 1251 and 866.
        private string FormatOfFile(string fileName, string text, int codePage)
        {
            var convertor = new EodConvertor();
            string path = Path.Combine(folder, fileName);
            // Encoding.GetEncoding for 1251 or 866 fails on .NET unless a code page provider is
            // registered, which is why the convertor is built before this line.
            File.WriteAllBytes(path, Encoding.GetEncoding(codePage).GetBytes(text));
            string dep;
            string name;
            string marker;
            convertor.GetFormatName(path, out dep, out name, out marker);
            return dep + " " + name + " " + marker;
        }

        [Fact]
        public void NameRulePicksFormatWithoutReadingFile()
        {
            string dep;
            string name;
            string marker;
            // The path has no folder and no file behind it, so the answer here cannot come from
            // content.
            new EodConvertor().GetFormatName("RV0001.xlsx", out dep, out name, out marker);
            Assert.Equal("KS PD4 ", dep + " " + name + " " + marker);
        }

        [Theory]
        [InlineData("noext", "KS PD4 ")]
        [InlineData("x.pd4", "KS PD4 ")]
        [InlineData("admin.dbf", "KS CHARGE201301 ")]
        [InlineData("x.dbf", "KS PD4 ")]
        [InlineData("платежи_ставрополь.xls", "KS PD4 ")]
        [InlineData("списания_201411.xlsx", "KS CHARGE ")]
        [InlineData("Отчёт по штрафам 201411.xlsx", "KS CHARGE201301 ")]
        [InlineData("EKSPORT.xls", "KS CHARGE201411 ")]
        [InlineData("Журнал учета.xlsx", "KS CHARGE201411 ")]
        [InlineData("прочее.xlsm", "KS CHARGE201301 ")]
        [InlineData("ФКП.xlsx", "KS CHARGE ")]
        [InlineData("Взысканные ФКП штрафы УВМ штрафы УР.xlsx", "KS CHARGE201301 ")]
        [InlineData("Взысканные штрафы.xlsm", "BA-KS TXBA201510 ")]
        [InlineData("ROSR1.00a", "KS PD4 ")]
        [InlineData("x.vzr", "KS PD4 ")]
        [InlineData("S1.z01", "KS PD4 ")]
        [InlineData("7705401340_1.y01", "KS PD4 ")]
        [InlineData("A1.001", "KS CHARGE ")]
        [InlineData("ADMPR1.txt", "KS CHARGE ")]
        [InlineData("x.zpr", "KS CHARGE ")]
        [InlineData("FINES_1.xml", "KS CHARGE201301 ")]
        [InlineData("DELO_1_UCHASTOK.xml", "KS CHARGE201411 ")]
        public void NameRulesApplyInOrder(string path, string expected)
        {
            // None of these files exist, so each result comes from the name alone; x.dbf gives PD4
            // while admin.dbf gives CHARGE201301, so more than the extension matters.
            Assert.Equal(expected, Format(path));
        }

        [Fact]
        public void XmlRootNamedChargeGivesItsLocalName()
        {
            // The namespace prefix is dropped: the root c:CHARGE201301 yields CHARGE201301 as the
            // name.
            Assert.Equal("KS CHARGE201301 ", FormatOfFile("x.xml", "<c:CHARGE201301 xmlns:c=\"urn:c\"/>", 1251));
        }

        [Fact]
        public void TextVersionLinePicksFormat()
        {
            // CRLF line endings are accepted; the version 2013.01 in the first line selects
            // CHARGE201301.
            Assert.Equal("KS CHARGE201301 ", FormatOfFile("k1.txt", "KS|2013.01|1\r\nN|1\r\n", 1251));
        }

        [Theory]
        [InlineData("k.txt", "KS|2011.01|1\nN|1", 1251, "KS CHARGE ")]
        [InlineData("k.txt", "KS|2014.07|1\nx", 1251, "KS PCC ")]
        [InlineData("k.txt", "KS|2099.01|1\nx", 1251, "KS CHARGE201411 ")]
        [InlineData("x.csv", "Идентификатор дела;ФИО;Дата рождения;Гражданство;Категория лица;Адрес регистрации;Место составления;Номер протокола;", 1251, "KS CHARGE201411 ")]
        [InlineData("x.csv", "a;b;c;d;e\nx", 1251, "KS PD4 ")]
        [InlineData("x.csv", "ОГРН;ИНН;КПП;Наименование организации;Расчетный счет;Наименование банка;Корреспондентский счет;БИК банка;ИНН банка;КПП банка;\nx", 1251, "GKH CORR ")]
        [InlineData("Штрафы за 2016.txt", "Фамилия\tИмя\tОтчество\tНаименование Юр.лица\tСтатья нарушения\tДата принятия решения\tСумма штрафа\t№ постановления\nx", 65001, "KS CHARGE201411 ")]
        [InlineData("x.txt", "КОД ПОДРАЗДЕЛЕНИЯ;НОМЕР УД;ФИО;ДАТА РОЖДЕНИЯ;УИП;КОД СТАТЬИ;СУММА ШТРАФА;ПРИМЕЧАНИЕ;ФЕД.СУД;МИР.СУД;ДАТА ВСТУПЛЕНИЯ ПРИГОВОРА В СИЛУ\nx", 866, "KS CHARGE201411 ")]
        [InlineData("x.txt", "L|Legenda|1\nx", 1251, "KS CHARGE ")]
        [InlineData("x.txt", "L|1\nx", 1251, "KS PD4 ")]
        [InlineData("x.txt", "#FILESUM\n#TYPE\n#SERVICE\n#NOTE", 1251, "KS CHARGE201301 ")]
        [InlineData("POSTN1.txt", "#FILESUM\n#TYPE\n#SERVICE\n#NOTE", 1251, "KS PD4 ")]
        [InlineData("x.txt", "\tx\nx", 1251, "KS CHARGE201411 ")]
        [InlineData("x.txt", "2016-08-31 x\nx", 1251, "KS CHARGE201411 ")]
        [InlineData("x.txt", "2016-08-31\nx", 1251, "KS PD4 ")]
        [InlineData("x.txt", "plain text here\nx", 1251, "KS PD4 ")]
        [InlineData("x.rc7", "#1 Номер реестра", 1251, "KS PD4 ")]
        [InlineData("x.fkp", "#1", 1251, "KS PD4 ")]
        [InlineData("x.001", "#1\n#2\n#3\n#4\n#5\n#6", 1251, "KS PD4 ")]
        [InlineData("x.001", "1;2;3;4;5;6;7;8;9", 1251, "KS PD4 ")]
        // Files with fewer lines than a rule looks at, or a blank first line, fall through.
        [InlineData("x.dat", "", 1251, "KS CHARGE201411 ")]
        [InlineData("x.txt", "\nx", 1251, "KS PD4 ")]
        [InlineData("x.txt", "one line", 1251, "KS PD4 ")]
        [InlineData("x.txt", "#FILESUM", 1251, "KS PD4 ")]
        [InlineData("k.txt", "KS|2011.01|1", 1251, "KS CHARGE201411 ")]
        [InlineData("x.csv", "a;b", 1251, "KS CHARGE201411 ")]
        [InlineData("x.001", "#1\n#2", 1251, "KS CHARGE201411 ")]
        [InlineData("x.fkp", "\n#1", 1251, "KS CHARGE201411 ")]
        public void ContentRulesReadTheirCodePage(string fileName, string text, int codePage, string expected)
        {
            // Content can outweigh the extension: k.txt gives CHARGE for version 2011.01, PCC for
            // 2014.07 and CHARGE201411 for 2099.01. The #FILESUM header gives CHARGE201301 in
            // x.txt but PD4 in POSTN1.txt, so that name wins over the header. When no rule
            // matches, the fallback differs by file: an empty x.dat ends at CHARGE201411 while a
            // one-line x.txt ends at PD4.
            Assert.Equal(expected, FormatOfFile(fileName, text, codePage));
        }

        [Fact]
        public void ProtocolRuleGivesCharge201411ForExcel()
        {
            // The name alone would give CHARGE201301 here (see the rows with an empty value
            // below); the protocol code and command together turn it into CHARGE201411.
            Assert.Equal("KS CHARGE201411 ", Format("nach.xlsx", "PROTOCOLS_EOD_CAR_PLAT_IN", "convert_nach_ks_u_1"));
        }

        [Theory]
        [InlineData("x.xls", "PROTOCOLS_EOD_CAR_PLAT_IN", "AdmNachIn17_01", "KS CHARGE201411 ")]
        [InlineData("RV1.pd4", "PROTOCOLS_EOD_CAR_PLAT_IN", "convert_nach_ks_u_1", "KS PD4 ")]
        [InlineData("RV1.xml", "PROTOCOLS_EOD_ADMPR_DELO_IN", null, "KS ADMPR_DELO_MS ")]
        [InlineData("RV1.ani", "PROTOCOLS_EOD_ADMPR_DELO_IN", null, "KS ADMPR_DELO ")]
        [InlineData("RV1.sig", "PROTOCOLS_EOD_ADMPR_DELO_IN", null, "KS PD4 ")]
        [InlineData("nach.xlsx", "PROTOCOLS_EOD_CAR_PLAT_IN", "", "KS CHARGE201301 ")]
        [InlineData("nach.xlsx", "", "convert_nach_ks_u_1", "KS CHARGE201301 ")]
        public void ProtocolRulesComeBeforeNameRules(string path, string potocolCode, string convertCommand, string expected)
        {
            // An empty protocol code or empty convert command stops the protocol rule, so
            // nach.xlsx falls back to CHARGE201301. Under PROTOCOLS_EOD_ADMPR_DELO_IN the command
            // may be null, and the extension picks ADMPR_DELO_MS for .xml and ADMPR_DELO for .ani,
            // while .sig gets PD4.
            Assert.Equal(expected, Format(path, potocolCode, convertCommand));
        }
    }
}
