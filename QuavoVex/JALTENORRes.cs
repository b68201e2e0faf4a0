/*
 * Maps web-service error codes to message texts and shows them in a Windows error dialog. Texts
 * are looked up by numeric id in section RES of a per-language INI file whose path is held in
 * static state. SetRessourcePathL or SetRessourcePath must run before ReadFromIni can find
 * anything. Whenever a lookup yields null, GetDefaultText supplies built-in German texts.
 * ProcessWSError ties these together by turning a WSErrors code into a text id, reading caption
 * and text, falling back, and showing a message box, while IniFile wraps the Windows
 * profile-string API and GetInf returns any file's bytes as a hex string.
 */
using System;
using System.Windows.Forms;

namespace QuavoVex
{
    /// <summary>
    /// Selects which INI file SetRessourcePathL looks for; German is member 0, so it is also the
    /// value an unassigned field holds.
    /// </summary>
    public enum Language
    {
        German,
        English,
        French
    }
    public class JALTENORRes
    {
        /// <summary>
        /// INI file names searched for inside a RES folder, one per Language member.
        /// </summary>
        private const string GermanIni = "Default_DE.INL";
        private const string EnglishIni = "Default_EN.INL";
        private const string FrenchIni = "Default_FR.INL";
        private const string respath = @"\RES";
        /// <summary>
        /// Text ids double as INI keys (as "&lt;id&gt;.C") and as GetDefaultText cases; 81151,
        /// 81152 and 81170 have no case there, so their default is the empty string.
        /// </summary>
        public const int ERROR_WINDOW_CAPTION = 81150;
        public const int OPERATION_SUCCESSFULL = 81151;
        public const int MAC_ADDRESS_ERROR = 81152;
        public const int VOUCHER = 81170;
        /// <summary>
        /// Holds the full INI file path that ReadFromIni opens, not a folder; it is null until set,
        /// and SetRessourcePathL sets it back to null when no file is found.
        /// </summary>
        private static string ressourcepath;
        /// <summary>
        /// Read only by SetRessourcePathL, so it must be assigned before that call to pick the
        /// right file; left unassigned it stays German.
        /// </summary>
        public static Language language;

        /// <summary>
        /// Built-in German texts used when no INI text is available; any id without a case,
        /// including 0, returns "" rather than null, so callers always get a usable string. Ids
        /// 81154 and 81189 share the same text.
        /// </summary>
        public static string GetDefaultText(int no)
        {
            string res = "";
            switch (no)
            {
                case 81149:
                    res = "Passwort oder Benutzername wurden falsch eingegeben.";
                    break;
                case ERROR_WINDOW_CAPTION:
                    res = "Fehler!";
                    break;
                case 81154:
                    res = "Datenbankfehler";
                    break;
                case 81155:
                    res = "Gerät nicht bekannt";
                    break;
                case 81156:
                    res = "Gerät gehört anderem Benutzer";
                    break;
                case 81157:
                    res = "Konnte Zertifikat nicht laden";
                    break;
                case 81158:
                    res = "Konnte Gerät nicht hinzufügen";
                    break;
                case 81159:
                    res = "Konnte Gerät nicht aktualisieren";
                    break;
                case 81160:
                    res = "Konnte keine Lizenz hinzufügen";
                    break;
                case 81161:
                    res = "Keine gültige Lizenz";
                    break;
                case 81162:
                    res = "Formatfehler bei der Appkonfiguration";
                    break;
                case 81164:
                    res = "Unbekannte Gutscheinnummer";
                    break;
                case 81165:
                    res = "Konnte kein Update für den Gutschein durchführen.";
                    break;
                case 81166:
                    res = "Falsche Parameter für Gutscheinoperation übergeben.";
                    break;
                case 81182:
                    res = "Contoso Software Aktivierung";
                    break;
                case 81183:
                    res = "Prüfen und aktivieren";
                    break;
                case 81184:
                    res = "Abbrechen";
                    break;
                case 81185:
                    res = "Macaddresse fehlerhaft formatiert";
                    break;
                case 81186:
                    res = "Lizenz schon vergeben";
                    break;
                case 81187:
                    res = "Fehler bei Aktivierung";
                    break;
                case 81188:
                    res = "Maximale Anzahl an Aktivierungen erreicht";
                    break;
                case 81189:
                    res = "Datenbankfehler";
                    break;
                case 81190:
                    res = "Software kann nicht aktiviert werden";
                    break;
                case 81192:
                    res = "Lizenzcode eingeben:";
                    break;
                case 81193:
                    res = "Bitte warten, Aktivierung wird durchgeführt ...";
                    break;
            }
            return res;
        }
        /// <summary>
        /// Shows a modal error box for a WSErrors code, preferring the INI text and caption and
        /// falling back to GetDefaultText for whichever comes back null.
        /// </summary>
        public static void ProcessWSError(int errno)
        {
            string errtext = null;
            // The caption is read once up front, independent of which error is reported.
            string errcaption = ReadFromIni(ERROR_WINDOW_CAPTION);
            // Stays 0 for codes without a case below (for example NoError or UserDoesNotExist),
            // which later makes GetDefaultText return "" as the message.
            int textno = 0;
            switch (errno)
            {
                case WSErrors.CouldNotAuthenticate:
                    textno = 81149;
                    errtext = ReadFromIni(textno);
                    break;
                case WSErrors.CouldNotConnectToDatabase:
                    textno = 81154;
                    errtext = ReadFromIni(textno);
                    break;
                case WSErrors.DeviceNotFound:
                    textno = 81155;
                    errtext = ReadFromIni(textno);
                    break;
                case WSErrors.DeviceBelongsToDifferentUser:
                    textno = 81156;
                    errtext = ReadFromIni(textno);
                    break;
                case WSErrors.CouldNotLoadCertificate:
                    textno = 81157;
                    errtext = ReadFromIni(textno);
                    break;
                case WSErrors.CouldNotAddAndroidDevice:
                    textno = 81158;
                    errtext = ReadFromIni(textno);
                    break;
                case WSErrors.CouldNotUpdateAndroidDevice:
                    textno = 81159;
                    errtext = ReadFromIni(textno);
                    break;
                case WSErrors.CouldNotAddLicense:
                    textno = 81160;
                    errtext = ReadFromIni(textno);
                    break;
                case WSErrors.NoValidLicense:
                    textno = 81161;
                    errtext = ReadFromIni(textno);
                    break;
                case WSErrors.BadAppConfigFormat:
                    textno = 81162;
                    errtext = ReadFromIni(textno);
                    break;
                case WSErrors.CouldNotFindVoucher:
                    textno = 81164;
                    errtext = ReadFromIni(textno);
                    break;
                case WSErrors.CouldNotUpdateVoucher:
                    textno = 81165;
                    errtext = ReadFromIni(textno);
                    break;
                case WSErrors.DifferenceNotAllowed:
                    textno = 81166;
                    errtext = ReadFromIni(textno);
                    break;
                case WSErrors.InvalidMacFormat:
                    textno = 81185;
                    errtext = ReadFromIni(textno);
                    break;
                case WSErrors.AlreadyLicensed:
                    textno = 81186;
                    errtext = ReadFromIni(textno);
                    break;
                case WSErrors.CodeNotFound:
                    textno = 81187;
                    errtext = ReadFromIni(textno);
                    break;
                case WSErrors.ActivationLimitReached:
                    textno = 81188;
                    errtext = ReadFromIni(textno);
                    break;
                case WSErrors.MySqlErrorOnActivation:
                    textno = 81189;
                    errtext = ReadFromIni(textno);
                    break;
                case WSErrors.WrongStatus:
                    textno = 81190;
                    errtext = ReadFromIni(textno);
                    break;
            }
            // ReadFromIni returns null only when no resource path is set; a key missing from an
            // existing INI comes back as "" and is shown as is, without the German default.
            if (errtext == null)
            {
                errtext = GetDefaultText(textno);
            }
            if (errcaption == null)
            {
                errcaption = GetDefaultText(ERROR_WINDOW_CAPTION);
            }
            if (errtext != null)
            {
                if (errcaption != null)
                {
                    // MessageBoxIcon.Hand is the stop/error icon; the call blocks until the user
                    // presses OK.
                    MessageBox.Show(errtext, errcaption, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                }
            }
        }
        /// <summary>
        /// Strips the last path segment and returns the parent with a trailing backslash. Scanning
        /// starts at Length - 2 so a trailing backslash is skipped, e.g. "C:\App\Bin\" and
        /// "C:\App\Bin" both give "C:\App\". A root like "C:\", or a path with no backslash
        /// before its last character, is kept and only given the trailing backslash.
        /// </summary>
        public static string DirectoryUp(string dir)
        {
            if (dir != null)
            {
                int i;
                for (i = dir.Length - 2; i >= 0; i--)
                {
                    if (dir[i] == '\\')
                        break;
                }
                // If no backslash is found, i ends at -1 and the whole path is kept.
                dir = dir.Substring(0, i >= 0 ? i : dir.Length);
            }
            // A null or empty dir throws here.
            if (dir[dir.Length - 1] != '\\')
            {
                dir = dir + '\\';
            }
            return dir;
        }
        /// <summary>
        /// Stores the given string as the INI file path as is, replacing anything set by
        /// SetRessourcePathL; no existence check is made.
        /// </summary>
        public static void SetRessourcePath(string path)
        {
            ressourcepath = path;
        }
        /// <summary>
        /// Derives the INI location from a file path such as an executable path. GetDirectoryName
        /// drops the file name, e.g. "C:\App\Bin\prog.exe" gives "C:\App\Bin". The code then looks
        /// for RES\&lt;language file&gt; there, and if that file is absent, under the parent
        /// returned by DirectoryUp ("C:\App\").
        /// </summary>
        public static void SetRessourcePathL(string basepath)
        {
            string dir=System.IO.Path.GetDirectoryName(basepath);
            string resourcefile =null;
            switch (language)
            {
                case Language.German:
                    if (System.IO.File.Exists(dir + "\\RES\\"+GermanIni))
                    {
                        resourcefile = dir + "\\RES\\" + GermanIni;
                    }
                    else
                    {
                        // Only one level up is tried; a file two levels higher is not found.
                        dir = DirectoryUp(dir);
                        if (System.IO.File.Exists(dir + "\\RES\\" + GermanIni))
                        {
                            resourcefile = dir + "\\RES\\" + GermanIni;
                        }
                    }
                    break;
                case Language.English:
                    if (System.IO.File.Exists(dir + "\\RES\\" + EnglishIni))
                    {
                        resourcefile = dir + "\\RES\\" + EnglishIni;
                    }else{
                        dir = DirectoryUp(dir);
                        if (System.IO.File.Exists(dir + "\\RES\\" + EnglishIni))
                        {
                            resourcefile = dir + "\\RES\\" + EnglishIni;
                        }
                    }
                    break;
                case Language.French:
                    if (System.IO.File.Exists(dir + "\\RES\\" + FrenchIni))
                    {
                        resourcefile = dir + "\\RES\\" + FrenchIni;
                    }
                    else
                    {
                        dir = DirectoryUp(dir);
                        if (System.IO.File.Exists(dir + "\\RES\\" + FrenchIni))
                        {
                            resourcefile = dir + "\\RES\\" + FrenchIni;
                        }
                    }
                    break;
                default:
                    break;
            }
            // Assigned even when null, so a failed search clears any previously set path and
            // ReadFromIni then returns null for every id.
            ressourcepath = resourcefile;
        }
        /// <summary>
        /// Reads the value of key "&lt;id&gt;.C" in section RES, e.g. id 81150 reads key "81150.C".
        /// A new IniFile is created on every call, so the path in effect at call time is used.
        /// </summary>
        public static string ReadFromIni(int id)
        {
            IniFile res;
            string ResText=null;
            if (ressourcepath!=null)
            {
            res = new IniFile(ressourcepath);

            ResText = res.IniReadValue("RES", id + ".C");
            }
            return ResText;
        }
        /// <summary>
        /// Returns the whole file as an uppercase hex string without separators:
        /// BitConverter.ToString gives "0A-FF" for bytes 0x0A, 0xFF, and removing the dashes yields
        /// "0AFF". An empty file gives "".
        /// </summary>
        public static string GetInf(string path)
        {
            string inf = "";
            System.IO.BinaryReader br = null;
            try
            {
                // Opening a missing or locked file throws out of the method; the finally block
                // still runs, with br still null.
                br = new System.IO.BinaryReader(new System.IO.FileStream(path,System.IO.FileMode.Open, System.IO.FileAccess.Read));
                byte[] by = new byte[br.BaseStream.Length];
                br.Read(by, 0, by.Length);
                inf = BitConverter.ToString(by).Replace("-", "");
            }
            finally
            {
                if (br != null)
                {
                    // Closing the reader also closes the FileStream it wraps.
                    br.Close();
                }
            }
            return inf;
        }
    }
    /// <summary>
    /// Thin wrapper over the kernel32 private-profile functions for one INI file path given at
    /// construction.
    /// </summary>
    public class IniFile
    {
        /// <summary>
        /// Public and mutable, so changing it redirects later reads and writes of the same
        /// instance.
        /// </summary>
        public string path;

        [System.Runtime.InteropServices.DllImport("kernel32")]
        private static extern long WritePrivateProfileString(string section,
            string key, string val, string filePath);
        [System.Runtime.InteropServices.DllImport("kernel32")]
        private static extern int GetPrivateProfileString(string section,
                 string key, string def, System.Text.StringBuilder retVal,
            int size, string filePath);

        public IniFile(string INIPath)
        {
            path = INIPath;
        }
        public void IniWriteValue(string Section, string Key, string Value)
        {
            // The API's return value is discarded, so a failed write goes unnoticed by the caller.
            WritePrivateProfileString(Section, Key, Value, this.path);
        }

        /// <summary>
        /// Returns "" rather than null when the section, key or file is missing, because "" is
        /// passed as the API default. Values are cut to fit the 20000-character buffer and trimmed
        /// of surrounding whitespace.
        /// </summary>
        public string IniReadValue(string Section, string Key)
        {
            System.Text.StringBuilder temp = new System.Text.StringBuilder(20000);
            GetPrivateProfileString(Section, Key, "", temp, 20000, this.path);
            return temp.ToString().Trim();
        }
    }
    /// <summary>
    /// Result codes returned by the web service: 0 means success and every failure is negative.
    /// Only some codes have a case in ProcessWSError; the others fall through to an empty default
    /// message.
    /// </summary>
    public static class WSErrors
    {
        public const int NoError = 0;
        public const int CouldNotConnectToDatabase = -1;
        //User existiert nicht?(Falscher Code)
        public const int UserDoesNotExist = -2;
        //Gerät nicht gefunden
        public const int DeviceNotFound = -3;
        //Gerät schon besetzt
        public const int DeviceAlreadyOccupied = -4;
        //Passwort oder Username falsch (abgelehnt)
        public const int CouldNotAuthenticate = -5;
        //Nutzer schon vorhanden (Code doppelt vorhanden)
        public const int UserNoAlreadyExists = -6;
        //Username schon vorhanden
        public const int UsernameAlreadyExists = -7;
        //Konnte User nicht zur Datenbank hinzufügen
        public const int CouldNotAddUserToDatabase = -8;
        /// <summary>
        /// Has no case in ProcessWSError, so it is shown with an empty message text.
        /// </summary>
        public const int NothingHappened = -9;
        //Gerät gehört einem anderen User
        public const int DeviceBelongsToDifferentUser = -10;
        //Gerät ist nicht besetzt
        public const int DeviceNotOccupied = -11;
        //Lizenz wurde schon hochgestuft ->Update oder Downgrade ist nicht möglich
        public const int UpgradeLicenseAlreadySet = -12;
        //Konnte Zertifikat für Android Apps nicht laden
        public const int CouldNotLoadCertificate = -13;
        //Konnte Gerät nicht hinzufügen
        public const int CouldNotAddAndroidDevice = -14;
        //Konnte Gerät nicht besetzen
        public const int CouldNotUpdateAndroidDevice = -15;
        //Konnte Lizenz nicht hinzufügen
        public const int CouldNotAddLicense = -16;
        //Keine Valide belibige Lizenz gefunden
        public const int NoValidLicense = -17;
        //Appkonfig fehlerhaft formatiert
        public const int BadAppConfigFormat = -18;
        //Gutschein nicht gefunden
        public const int CouldNotFindVoucher = -19;
        //Gutschein konnte nicht geupdated werden
        public const int CouldNotUpdateVoucher = -20;
        //GutscheinOp- differenz ist nicht gleich einer der erlaubten
        public const int DifferenceNotAllowed = -21;

        /// <summary>
        /// Codes -22 to -27 are mapped in order by ProcessWSError to text ids 81185 to 81190.
        /// </summary>
        public const int InvalidMacFormat = -22;
        public const int AlreadyLicensed = -23;
        public const int CodeNotFound = -24;
        public const int ActivationLimitReached = -25;
        public const int MySqlErrorOnActivation = -26;
        public const int WrongStatus = -27;

    }
}
