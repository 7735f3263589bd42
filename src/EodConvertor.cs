/*
 * Works out, from a file's path and contents, a department code, a format name and a marker, all
 * returned through out parameters. The rules run in a fixed order, and the first one that matches
 * sets the values and returns. The order is: a protocol code with a convert command, then the
 * extension and file name, then the XML root element, then the first lines read in three
 * encodings. When no rule matches, or a rule returns early without assigning, the defaults "KS",
 * "CHARGE201411" and an empty marker stay. The file is opened only when no rule based on the name
 * has decided. The encodings it decodes with depend on the static constructor's code-page
 * registration.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using System.Xml.XPath;

namespace FormatFinder
{
    /// <summary>
    /// Holds no fields. The only shared setup is the one-time code-page registration, so one
    /// instance can classify any number of paths.
    /// </summary>
    public class EodConvertor
    {
        // Code pages 1251 and 866, read by the content checks, are not built into .NET.
        static EodConvertor()
        {
            // The type initializer runs before the first use of the class. This means the later
            // Encoding.GetEncoding(1251) and Encoding.GetEncoding(866) calls find the registered
            // code pages.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        }

        /// <summary>
        /// Получить имя формата
        /// </summary>
        /// <param name="path">путь к файлу для определения формата</param>
        public void GetFormatName(string path, out string dep, out string name, out string marker)
        {
            // Passing null for both the protocol code and the convert command skips the two
            // protocol-specific rules. Classification then rests only on the extension, the file
            // name and the contents.
            GetFormatName(path, out dep, out name, out marker, null, null);
        }

        /// <summary>
        /// Rule order decides the result, because broad rules shadow narrower ones further down. A
        /// new rule must go above any existing rule that would already catch the same files. Every
        /// path leaves marker as the empty string.
        /// </summary>
        public void GetFormatName(string path, out string dep, out string name, out string marker, string potocolCode, string convertCommand)
        {
            // Defaults are set before any test. Every rule that returns without assigning, such as
            // the "#%" header, an unknown "KS|" version or a date-led TXT line, reports exactly
            // these values.
            dep = "KS";
            name = "CHARGE201411";
            marker = "";
            // Extension keeps its leading dot and is upper-cased, so "report.xlsx" gives ".XLSX"
            // and a name without a dot gives "". The comparisons below all use upper-case
            // literals.
            string Extension = Path.GetExtension(path).ToUpper();

            //Конвертация НачУчрСобПУрЧор_1 и НачНачальнПУрЧор_1 в формат XLSX
            if (!string.IsNullOrEmpty(potocolCode)
                && !string.IsNullOrEmpty(convertCommand)
                && potocolCode == "PROTOCOLS_EOD_CAR_PLAT_IN"
                && (convertCommand.StartsWith("convert_nach_ks_u") || convertCommand.StartsWith("AdmNachIn17_01"))
                && (Extension == ".XLSX" || Extension == ".XLS" || Extension == ".XLSM"))
            {
                // These values equal the defaults, but returning here keeps the name-based Excel
                // rules from choosing another format. For example, "Списания_01.xlsx" would
                // otherwise become CHARGE.
                dep = "KS";
                name = "CHARGE201411";
                marker = "";
                return;
            }

            // With a null protocol code this comparison is false. Extensions other than XML and
            // ANI fall through to the general rules below.
            if (potocolCode == "PROTOCOLS_EOD_ADMPR_DELO_IN")
            {
                if (Extension.ToLower() == ".xml")
                {
                    dep = "KS";
                    name = "ADMPR_DELO_MS";
                    marker = "";
                    return;
                }
                else if (Extension.ToLower() == ".ani")
                {
                    dep = "KS";
                    name = "ADMPR_DELO";
                    marker = "";
                    return;
                }
            }

            // A path with no extension is PD4 without the file being read. This is also why the
            // later Substring on Extension always has a dot to skip.
            if (string.IsNullOrEmpty(Extension))
            {
                dep = "KS";
                name = "PD4";
                marker = "";
                return;
            }
            // The "RV" prefix is case-sensitive and applies to any extension, so "RV01.xlsx" is
            // PD4 before the Excel rules are reached.
            if (Path.GetFileNameWithoutExtension(path).StartsWith("RV"))
            {
                dep = "KS";
                name = "PD4";
                marker = "";
                return;
            }
            if (Extension == ".PD4" || Extension == ".SIG")
            {
                dep = "KS";
                name = "PD4";
                marker = "";
                return;
            }

            // The lower-cased full name is used only by the regular expression below.
            string fileName = Path.GetFileName(path);
            fileName = fileName.ToLower();
            
            //формат платежей КС-БА по лицевым счетам
            if (Extension == ".DBF" && !Path.GetFileNameWithoutExtension(path).ToLower().Contains("bnkseek") &&
                !Regex.IsMatch(fileName, @"^\d{4}_\d{2}[on].dbf", RegexOptions.IgnoreCase))
            {
                dep = "KS";
                // "admin" anywhere in the lower-cased base name gives CHARGE201301, for example
                // "admin_01.dbf". Every other DBF file that reaches this rule is PD4.
                name = Path.GetFileNameWithoutExtension(path).ToLower().Contains("admin") ? "CHARGE201301" : "PD4";
                marker = "";
                return;
            }

            //платежи Ставрополь
            if (Extension == ".XLS" && Path.GetFileNameWithoutExtension(path).ToLower().StartsWith("платежи_ставрополь"))
            {
                dep = "KS";
                name = "PD4";
                marker = "";
                return;
            }

            //формат файлов XLSX
            if (Extension == ".XLSX" || Extension == ".XLS" || Extension == ".XLSM")
            {
                // This rule is checked before the Excel catch-all below, so a "списания_" name
                // gets CHARGE rather than CHARGE201301.
                if (Path.GetFileNameWithoutExtension(path).ToLower().StartsWith("списания_"))
                {
                    dep = "KS";
                    name = "CHARGE";
                    marker = "";
                    return;
                }
            }
            if (Extension == ".XLSX" || Extension == ".XLS" || Extension == ".XLSM")
            {
                if (Path.GetFileNameWithoutExtension(path).ToUpper().StartsWith("ОТЧЁТ ПО ШТРАФАМ"))
                {
                    dep = "KS";
                    name = "CHARGE201301";
                    marker = "";
                    return;
                }
            }
            if (Extension == ".XLSX" || Extension == ".XLS" || Extension == ".XLSM")
            {
                // The mix of ToUpper and ToLower makes every keyword test case-insensitive. The
                // last two tests use the full file name, which does not change a prefix match.
                if (Path.GetFileNameWithoutExtension(path).ToUpper().Contains("201411") || Path.GetFileNameWithoutExtension(path).ToUpper().Contains("EKSPORT")
                    || Path.GetFileNameWithoutExtension(path).ToLower().Contains("информация по госпошлине о прошедших аттестацию")
                    || Path.GetFileNameWithoutExtension(path).ToLower().Contains("по лицензированию")
                    || Path.GetFileNameWithoutExtension(path).ToLower().Contains("начисление ср дпс")
                    || Path.GetFileNameWithoutExtension(path).ToLower().Contains("_gcase")
                    || Path.GetFileName(path).ToUpper().StartsWith("ШТРАФЫ ЗА")
                    || Path.GetFileName(path).ToUpper().StartsWith("ФМС_ПРОТОКОЛЫ")
                    )
                {
                    dep = "KS";
                    name = "CHARGE201411";
                    marker = "";
                    return;
                }
            }
            if (Extension == ".XLSX" || Extension == ".XLS" || Extension == ".XLSM")
            {
                // Catch-all for Excel files. Anything without "ФКП" and not starting with
                // "ВЗЫСКАННЫЕ" ends here, so the later Excel rules only ever see those two kinds
                // of names. The "ФКП" test is case-sensitive, while the keywords are compared in
                // lower case.
                if (!Path.GetFileNameWithoutExtension(path).Contains("ФКП") &&
                    !Path.GetFileNameWithoutExtension(path).ToUpper().StartsWith("ВЗЫСКАННЫЕ"))
                {
                    // For example, "Журнал учёта.xlsx" gives CHARGE201411, while "Отчёт.xlsx"
                    // gives CHARGE201301.
                    dep = "KS";
                    name = Path.GetFileNameWithoutExtension(path).ToLower().Contains("журнал")
                           || Path.GetFileNameWithoutExtension(path).ToLower().Contains("книга")
                           || Path.GetFileNameWithoutExtension(path).ToLower().Contains("уголовные")
                           || Path.GetFileNameWithoutExtension(path).ToLower().Contains("адм.практика")
                           || Path.GetFileNameWithoutExtension(path).ToLower().Contains("gos_posh")
                           || Path.GetFileNameWithoutExtension(path).ToLower().Contains("экзамены")
                           ? "CHARGE201411"
                           : "CHARGE201301";
                    marker = "";
                    return;
                }
            }
            if (Extension == ".XLSX" || Extension == ".XLS" || Extension == ".XLSM")
            {
                // After the catch-all, only Excel names that contain "ФКП" or start with
                // "ВЗЫСКАННЫЕ" get here. This rule takes the "ФКП" ones that do not start with
                // "ВЗЫСКАННЫЕ".
                if (Path.GetFileNameWithoutExtension(path).Contains("ФКП") &&
                    !Path.GetFileNameWithoutExtension(path).ToUpper().StartsWith("ВЗЫСКАННЫЕ"))
                {
                    dep = "KS";
                    name = "CHARGE"; //KS/OP_VZYSKAN_201210_201411.XLSX KS/OP_VZYSKAN_201311_201411.XLSX формат, с разными форматами 
                    marker = "";
                    return;
                }
            }
            if (Extension == ".XLSX" || Extension == ".XLS" || Extension == ".XLSM")
            {
                // Every Excel name still here starts with "ВЗЫСКАННЫЕ". Those that also contain
                // both "ШТРАФЫ УВМ" and "ШТРАФЫ УР" become CHARGE201301, and the rest go to the
                // next rule.
                if (Path.GetFileNameWithoutExtension(path).ToUpper().Contains("ШТРАФЫ УВМ") &&
                    Path.GetFileNameWithoutExtension(path).ToUpper().Contains("ШТРАФЫ УР"))
                {
                    dep = "KS";
                    name = "CHARGE201301";
                    marker = "";
                    return;
                }
            }
            if (Extension == ".XLSX" || Extension == ".XLS" || Extension == ".XLSM")
            {
                // This always matches the Excel files that are left, so no Excel file reaches the
                // content reads below. It is the only rule that yields the "BA-KS" department.
                if (Path.GetFileNameWithoutExtension(path).ToUpper().StartsWith("ВЗЫСКАННЫЕ"))
                {
                    dep = "BA-KS";
                    name = "TXBA201510";
                    marker = "";
                    return;
                }
            }




            // Both the extension and the case-sensitive "ROSR" part must match. Other .00A files
            // go on to the content checks.
            if (Extension == ".00A" && Path.GetFileNameWithoutExtension(path).Contains("ROSR"))
            {
                dep = "KS";
                name = "PD4";
                marker = "";
                return;
            }
            if (Extension == ".VZR")
            {
                dep = "KS";
                name = "PD4";
                marker = "";
                return;
            }
            // Three alternatives lead to PD4. The first is an extension starting ".Z" with an
            // upper-case "S" name. The second is a base name starting with the given digit string
            // and an extension ending in "r" in any case. The third is a name starting "s" or "S"
            // with such an extension. For example, "S0102.Z15" and "s1.abr" are PD4, and an "S"
            // named .ZPR file is taken here before the CHARGE rule below.
            if ((Extension.StartsWith(".Z") && Path.GetFileNameWithoutExtension(path).StartsWith("S"))
                || (Path.GetFileNameWithoutExtension(path).StartsWith("3664062360") && Path.GetExtension(path).ToLower().EndsWith("r"))
                || (Path.GetFileNameWithoutExtension(path).ToLower().StartsWith("s") && Path.GetExtension(path).ToLower().EndsWith("r")))
            {
                dep = "KS";
                name = "PD4";
                marker = "";
                return;
            }
            if (Extension.StartsWith(".Y"))
            {
                // A ".Y" file whose name does not contain or start with one of the listed digit
                // strings continues to the later rules.
                if (Path.GetFileNameWithoutExtension(path).Contains("7705401340") || Path.GetFileNameWithoutExtension(path).StartsWith("907095017") ||
                    Path.GetFileNameWithoutExtension(path).StartsWith("2901181892") || Path.GetFileNameWithoutExtension(path).StartsWith("2906001504"))
                {
                    dep = "KS";
                    name = "PD4";
                    marker = "";
                    return;
                }
            }
            // A name starting with "A" plus a purely numeric extension, for example "A123.001",
            // counts as CHARGE.
            if ((Path.GetFileName(path).ToUpper().StartsWith("A") && int.TryParse(Path.GetExtension(path).Replace(".", string.Empty), out _))
                || (Path.GetFileName(path).ToUpper().StartsWith("ADMPR")
                || Path.GetFileName(path).ToUpper().Contains("VODFEO")
                || Path.GetFileName(path).ToUpper().Contains("REGFEO")
                || Extension == ".ZPR"))
            {
                dep = "KS";
                name = "CHARGE";
                marker = "";
                return;
            }
            if (Extension == ".XML")
            {
                // XML files with these prefixes are decided by name alone. Files with the same
                // prefixes but other extensions are handled later by a check of their first line.
                if (Path.GetFileName(path).ToUpper().StartsWith("FINES_")
                   || Path.GetFileName(path).ToUpper().StartsWith("SERVICES_")
                   || Path.GetFileName(path).ToUpper().StartsWith("ALL_")
                   )
                {
                    dep = "KS";
                    name = "CHARGE201301";
                    marker = "";
                    return;
                }
            }
            // Both tests are case-insensitive, so "delo_x_uchastok.xml" gives CHARGE201411.
            if (Extension == ".XML" && Path.GetFileName(path).ToUpper().StartsWith("DELO_") &&
                Path.GetFileName(path).ToUpper().Contains("UCHASTOK"))
            {
                dep = "KS";
                name = "CHARGE201411";
                marker = "";
                return;
            }
            if (Extension == ".XML")
            {
                // The whole document is parsed only to read the root element. A file that is not
                // well-formed XML makes XDocument.Load throw, and the exception leaves this
                // method.
                XName docRootName = XDocument.Load(path).Root.Name;
                if (docRootName.LocalName.StartsWith("CHARGE"))
                {
                    dep = "KS";
                    // The root's local name becomes the format name, ignoring any namespace. For
                    // example, a root of CHARGE201301 gives "CHARGE201301", while roots not
                    // starting with "CHARGE" in that case go on to the text checks.
                    name = docRootName.LocalName;
                    marker = "";
                    return;
                }
            }

            // The same file is read three times, as Windows-1251, as DOS 866 and as UTF-8, because
            // different sources use different code pages. Each later header check picks the
            // decoding its format uses. An empty file is read as one blank line, so every check
            // below has a line 0. Checks on lines[1] to lines[5] test that the file has those lines.
            string[] lines = File.ReadAllLines(path, Encoding.GetEncoding(1251));
            string[] dosLines = File.ReadAllLines(path, Encoding.GetEncoding(866));
            string[] utf8Lines = File.ReadAllLines(path, Encoding.UTF8);
            if (lines.Length == 0)
            {
                // From here on the three names refer to one shared array, which the rules below
                // only read.
                lines = dosLines = utf8Lines = new[] { "" };
            }
            // A "#%" first line returns the defaults for every extension still in play, ahead of
            // all the extension-specific rules below.
            if (lines[0].StartsWith("#%"))
            {
                return;
            }
            // Because the line starts with "KS|", Split always yields at least two parts, so index
            // 1 exists.
            if (lines[0].StartsWith("KS|"))
            {
                //быстросозданный формат
                if (Extension == ".SPR")
                {
                    // A ".SPR" file returns the defaults whatever version follows "KS|".
                    return;
                }
                // The version token after "KS|" chooses the format. Unknown or empty versions,
                // as in a first line of only "KS|", keep the defaults.
                switch (lines[0].Split('|')[1])
                {
                    case "2011.01":
                        {
                            // Version 2011.01 is CHARGE only when the second line is an "N|"
                            // record. Otherwise, or with no second line, the defaults are kept.
                            if (lines.Length > 1 && lines[1].StartsWith("N|"))
                            {
                                dep = "KS";
                                name = "CHARGE";
                                marker = "";
                                return;
                            }
                            return;
                        }
                    // These four versions all map to CHARGE.
                    case "2011.12":
                    case "2010.02":
                    case "2012.01":
                    case "2008.04":
                        {
                            dep = "KS";
                            name = "CHARGE";
                            marker = "";
                            return;
                        }
                    // These two versions map to CHARGE201301.
                    case "2013.01":
                    case "2009.09":
                        {
                            dep = "KS";
                            name = "CHARGE201301";
                            marker = "";
                            return;
                        }
                    // Version 2014.11 writes the same values as the defaults explicitly.
                    case "2014.11":
                        dep = "KS";
                        name = "CHARGE201411";
                        marker = "";
                        return;
                    // This is the only rule that yields the PCC format.
                    case "2014.07":
                        {
                            dep = "KS";
                            name = "PCC";
                            marker = "";
                            return;
                        }

                    default:
                        return;
                }
            }
            // XML files with these prefixes already returned by name. Here, other extensions count
            // as CHARGE201301 only when the first line starts with "#". A "#%" line never gets
            // this far.
            if ((Path.GetFileName(path).ToUpper().StartsWith("FINES_")
                 || Path.GetFileName(path).ToUpper().StartsWith("SERVICES_")
                 || Path.GetFileName(path).ToUpper().StartsWith("ALL_")))
            {
                if (lines[0].StartsWith("#"))
                {
                    dep = "KS";
                    name = "CHARGE201301";
                    marker = "";
                    return;
                }
            }
            if (Extension == ".CSV")
            {
                // The CSV headers are matched against the Windows-1251 decoding, except the last
                // rule, which uses UTF-8.
                if (lines[0].StartsWith("Идентификатор дела;ФИО;Дата рождения;Гражданство;Категория лица;"
                                        + "Адрес регистрации;Место составления;Номер протокола;"))
                {
                    dep = "KS";
                    name = "CHARGE201411";
                    marker = "";
                    return;
                }
                // The second line is tested only when it exists, so a one-line CSV file can still
                // match on its first line alone.
                if (lines[0].StartsWith("Номер разрешения;Дата выдачи  дата начала действия;")
                    || (lines.Length > 1 && lines[1].Contains("Отчет о сборах, штрафах и платежах")))
                {
                    dep = "KS";
                    name = "CHARGE201301";
                    marker = "";
                    return;
                }
                if (lines[0].StartsWith("Дата приёма и рег №"))
                {
                    dep = "KS";
                    name = "CHARGE201411";
                    marker = "";
                    return;
                }
                if (lines[0].StartsWith("ATTEST [Свидетельства об аттестации]"))
                {
                    dep = "KS";
                    name = "CHARGE";
                    marker = "";
                    return;
                }
                // A first line of exactly five semicolon-separated fields, that is four semicolons
                // as in "a;b;c;d;e", is PD4. The specific headers above are checked first and win.
                if (lines[0].StartsWith("Банк;Отделение банка;Номер мерчанта") || lines[0].Contains("Строки ПРДС и распоряжения о перечислении ДС") ||
                    lines[0].Split(';').Length == 5
                    )
                {
                    dep = "KS";
                    name = "PD4";
                    marker = "";
                    return;
                }
                // This is the only rule that yields the "GKH" department and the CORR format.
                if (lines[0].StartsWith("ОГРН;ИНН;КПП;Наименование организации;Расчетный счет;Наименование банка;"
                    + "Корреспондентский счет;БИК банка;ИНН банка;КПП банка;"))
                {
                    dep = "GKH";
                    name = "CORR";
                    marker = "";
                    return;
                }
                // This header is tab-separated and compared against the UTF-8 decoding of the
                // first line. A CSV file that matches none of these rules keeps the defaults,
                // because the numeric and other extension rules below cannot match ".CSV".
                if (Path.GetFileName(path).ToUpper().StartsWith("ШТРАФЫ ЗА") &&
                    utf8Lines[0].StartsWith("Фамилия\tИмя\tОтчество\tНаименование Юр.лица\tСтатья нарушения\tДата принятия решения\tСумма штрафа\t№ постановления"))
                {
                    dep = "KS";
                    name = "CHARGE201411";
                    marker = "";
                    return;
                }
            }

            // Needs a numeric extension and six lines that all start with "#". Extension is
            // non-empty here because the empty case returned earlier.
            if (int.TryParse(Extension.Substring(1, Extension.Length - 1), out _) && lines.Length > 5 && lines[0].StartsWith("#")
                     && lines[1].StartsWith("#")
                     && lines[2].StartsWith("#")
                     && lines[3].StartsWith("#")
                     && lines[4].StartsWith("#")
                     && lines[5].StartsWith("#")
                     )
            {
                dep = "KS";
                name = "PD4";
                marker = "";
                return;
            }
            // This catches XML files whose root name did not start with "CHARGE". The "SKYSEND"
            // test is case-insensitive.
            if (Extension == ".XML" && Path.GetFileName(path).ToUpper().Contains("SKYSEND"))
            {
                dep = "KS";
                name = "PD4";
                marker = "";
                return;
            }

            // 7705401340_1303_39301_20130410_9.TXT
            // 907095017-173801001-1303-39502-20130429-10.txt
            if (Extension == ".TXT")
            {
                // These three markers return the defaults instead of the PD4 fallback: an XML
                // declaration, an "ИдФайл:" line in a "TAX" file, and the client-bank exchange
                // header.
                if (lines[0].StartsWith("<?xml"))
                {
                    return;
                }
                if (lines[0].StartsWith("ИдФайл:") && Path.GetFileName(path).ToUpper().StartsWith("TAX"))
                {
                    return;
                }
                if (lines[0].StartsWith("1CClientBankExchange"))
                {
                    return;
                }
                if (Path.GetFileName(path).ToUpper().StartsWith("НАЧИСЛЕНИЕ ШТРАФЫ ГИБДД"))
                {
                    dep = "KS";
                    name = "CHARGE201301";
                    marker = "";
                    return;
                }
                // This is the same tab-separated UTF-8 check as in the CSV branch, for .TXT files
                // with the same name prefix.
                if (Path.GetFileName(path).ToUpper().StartsWith("ШТРАФЫ ЗА") &&
                    utf8Lines[0].StartsWith("Фамилия\tИмя\tОтчество\tНаименование Юр.лица\tСтатья нарушения\tДата принятия решения\tСумма штрафа\t№ постановления"))
                {
                    dep = "KS";
                    name = "CHARGE201411";
                    marker = "";
                    return;
                }
                if (Path.GetFileName(path).ToUpper().StartsWith("FEO_"))
                {
                    dep = "KS";
                    name = "CHARGE201301";
                    marker = "";
                    return;
                }
                // The "5D" prefix is case-sensitive.
                if (Path.GetFileName(path).StartsWith("5D"))
                {
                    dep = "KS";
                    name = "PD4";
                    marker = "";
                    return;
                }
                // "L|Legenda|" is checked before the generic "L|" rule below, so it wins. An "N"
                // line needs exactly twelve pipe-separated fields, that is eleven pipes.
                if (lines[0].StartsWith("L|Legenda|") || (lines[0].StartsWith("N") && lines[0].Split('|').Length == 12))
                {
                    dep = "KS";
                    name = "CHARGE";
                    marker = "";
                    return;
                }
                // This header is compared against the DOS 866 decoding, not the Windows-1251 one
                // used by the other TXT rules.
                if (dosLines[0].StartsWith("КОД ПОДРАЗДЕЛЕНИЯ;НОМЕР УД;ФИО;ДАТА РОЖДЕНИЯ;УИП;КОД СТАТЬИ;СУММА ШТРАФА;"
                    + "ПРИМЕЧАНИЕ;ФЕД.СУД;МИР.СУД;ДАТА ВСТУПЛЕНИЯ ПРИГОВОРА В СИЛУ"))
                {
                    dep = "KS";
                    name = "CHARGE201411";
                    marker = "";
                    return;
                }
                if (lines[0].StartsWith("L|"))
                {
                    dep = "KS";
                    name = "PD4";
                    marker = "";
                    return;
                }
                if (lines[lines.Length - 1].StartsWith("Номер платежного поручения") && lines[lines.Length - 1].Contains("дата платежного поручения"))
                {
                    dep = "KS";
                    name = "PD4";
                    marker = "";
                    return;
                }
                // The length guard makes sure four lines exist. Within this header set, a
                // case-sensitive "POSTN" file name gives PD4 and all others give CHARGE201301.
                if (lines.Length > 3 && lines[0].StartsWith("#FILESUM") && lines[1].StartsWith("#TYPE") && lines[2].StartsWith("#SERVICE") && lines[3].StartsWith("#NOTE"))
                {
                    if (Path.GetFileName(path).StartsWith("POSTN"))
                    {
                        dep = "KS";
                        name = "PD4";
                        marker = "";
                        return;
                    }
                    dep = "KS";
                    name = "CHARGE201301";
                    marker = "";
                    return;
                }
                // All seven substrings must appear somewhere in the first line, in any order.
                if (lines[0].Contains("КБК") && lines[0].Contains("ОКТМО") && lines[0].Contains("Сумма") && lines[0].Contains("ВИД УСЛУГИ")
                    && lines[0].Contains("№ удост.") && lines[0].Contains("дата выдачи") && lines[0].Contains("Ф.И.О."))
                {
                    dep = "KS";
                    name = "CHARGE201301";
                    marker = "";
                    return;
                }
                if (lines[0].StartsWith("Фамилия\tИмя\tОтчество\tГород\tУлица\tДом\tк\tкв") || lines[0].Contains("Вид наказания - ШТРАФЫ  (форма 6)"))
                {
                    dep = "KS";
                    name = "CHARGE201301";
                    marker = "";
                    return;
                }
                // The trimmed first line must equal one of the four exact header strings, so
                // surrounding spaces do not matter but any other difference fails.
                if (lines[0].Trim() == "ОАО АКБ \"БАШКОМСНАББАНК\"" || lines[0].Trim() == "Башкирский РФ ОАО Россельхозбанк" || lines[0].Trim() == "ООО  'ПромТрансБанк'" || lines[0].Trim() == "БАШКОМСНАББАНК (ПАО)")
                {
                    dep = "KS";
                    name = "PD4";
                    marker = "";
                    return;
                }
                if (lines[0].StartsWith("Результат поискового запроса"))
                {
                    dep = "KS";
                    name = "CHARGE";
                    marker = "";
                    return;
                }

                // A second line of six semicolon-separated fields, that is five semicolons after
                // trimming, is enough on its own for PD4.
                if (lines.Length > 1 && (lines[1].Trim().StartsWith("Лицевой счет;Адрес;Сумма;Дата;Назначение платежа") || lines[1].Trim().Split(';').Length == 6))
                {
                    dep = "KS";
                    name = "PD4";
                    marker = "";
                    return;
                }

                // IndexOf greater than 0 means the text is found after position 0. The line
                // therefore has more than one character, and Substring(0, 1) has a character to
                // take.
                if (lines[0].IndexOf("Номер реестра") > 0 && lines[0].Substring(0, 1) == "#")
                {
                    dep = "KS";
                    name = "PD4";
                    marker = "";
                    return;
                }

                if (lines[0].IndexOf("Плательщик:") > 0 && lines[0].Substring(0, 1) == "~")
                {
                    dep = "KS";
                    name = "PD4";
                    marker = "";
                    return;
                }

                // The "PAY" prefix is case-insensitive, while "/1=" must begin the first line.
                if (Path.GetFileName(path).ToUpper().StartsWith("PAY") && lines[0].StartsWith("/1="))
                {
                    dep = "KS";
                    name = "CHARGE";
                    marker = "";
                    return;
                }
                // Any first line that begins with a tab character is CHARGE201411, provided none
                // of the tests above matched.
                if (lines[0].StartsWith('\t'))
                {
                    dep = "KS";
                    name = "CHARGE201411";
                    marker = "";
                    return;
                }
                if (lines[0].StartsWith("SBRF3:KPP"))
                {
                    dep = "KS";
                    name = "PD4";
                    marker = "";
                    return;
                }

                if (lines[0].StartsWith("</ED"))
                {
                    return;
                }

                // A first line that begins with a parseable 10-character date, for example
                // "31.08.2016 ...", and is not followed by "#" or ";" returns the defaults.
                if (lines[0].Length > 10 && DateTime.TryParse(lines[0].Substring(0, 10), out _) && lines[0].Substring(10, 1) != "#" && lines[0].Substring(10, 1) != ";")
                {
                    return;
                }

                // Any TXT file that matched nothing above is treated as a PD4 payment file.
                dep = "KS";
                name = "PD4";
                marker = "";
                return;
            }

            //1597_231217_03411_4780_20160831_122431.RCS
            //1597_231217_03411_4779_20160831_122447.RC7
            //1024823940-166001001-1603-40101-20170504-6.RC0
            if (Extension.StartsWith(".RC"))
            {
                // Only this header decides ".RC" files. Other ".RC" files continue and, as their
                // extension is not numeric, end with the defaults.
                if (lines[0].IndexOf("Номер реестра") > 0 && lines[0].Substring(0, 1) == "#")
                {
                    dep = "KS";
                    name = "PD4";
                    marker = "";
                    return;
                }
            }
            if (Extension == ".FKP")
            {
                // A ".FKP" file is PD4 when its first line starts with "#". Otherwise it keeps the
                // defaults.
                if (lines[0].StartsWith('#'))
                {
                    dep = "KS";
                    name = "PD4";
                    marker = "";
                    return;
                }
            }

            // 085347927FKS0024476416  012016.DBF
            if (int.TryParse(Path.GetExtension(path).Replace(".", string.Empty), out _))
            {
                // Header lines with 9 or 10 semicolon fields count as payment rows, unless the
                // file is XML.
                if (lines[0].Split(';').Length == 10 || lines[0].Split(';').Length == 9) //085347752FKS0070005263_12_2015.DBF
                {
                    // A first line that opens with an XML declaration is excluded even when it
                    // happens to split into nine or ten fields.
                    if (!lines[0].StartsWith("<?xml version="))
                    {
                        dep = "KS";
                        name = "PD4";
                        marker = "";
                        return;
                    }
                }
            }
        }
    }
}
