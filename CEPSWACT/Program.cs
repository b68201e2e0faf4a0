#region Using directives
using System;
using System.IO;
using System.Windows.Forms;
using System.Timers;
using System.Diagnostics;

#endregion

namespace CEPSWACT
{
    /// <summary>
    /// The list of result codes to communicate with the calling application
    /// </summary>
    public enum ResultCodes
    {
        /// <summary>
        /// Unknown error during application call
        /// </summary>
        HDDReadError = -5,

        /// <summary>
        /// The structure of the result check could not be read
        /// </summary>
        ErrorOnResultCheck = -4,

        /// <summary>
        /// There aren't enough parameters supplied
        /// </summary>
        NotEnoughParameters = -3,

        /// <summary>
        /// Cannot load the m_exdynxx.dll components
        /// </summary>
        DLLLoadError = -2,

        /// <summary>
        /// The computation has been aborted
        /// </summary>
        Abort = -1,

        /// <summary>
        /// No Error
        /// </summary>
        Ok = 0,
    }

    /// <summary>
    /// How a close has been initiated
    /// </summary>
    enum CloseReason
    {
        /// <summary>
        /// Reserved for the time when the application is closed automatically. This includes the time when it is regularly closed after successful completion
        /// </summary>
        successful,

        /// <summary>
        /// When the user clicks on a form close button
        /// </summary>
        abort,

        /// <summary>
        /// Never used so far
        /// </summary>
        other
    };

    /// <summary>
    /// Languages supported by this application
    /// </summary>
    enum Language
    {
        /// <summary>
        /// German
        /// </summary>
        German,

        /// <summary>
        /// English
        /// </summary>
        English,

        /// <summary>
        /// French
        /// </summary>
        French
    }

    /// <summary>
    /// Implements the main program entry point
    /// </summary>
    static class Program
    {
        #region Members

        /// <summary>
        /// The result file name
        /// </summary>
        private const string RESULT_FILE = "user.lif";

        /// <summary>
        /// The current result code
        /// </summary>
        private static ResultCodes result = ResultCodes.Ok;

        /// <summary>
        /// Stores the full path to the Results.xml file
        /// </summary>
        public static string PATH = "";

        /// <summary>
        /// Stores the path selected by the user to save modified user.lif
        /// </summary>
        public static string DESTINATION = "";

        /// <summary>
        /// Stores the path to the certificate that the the user submitted
        /// </summary>
        public static string CERTIFICATEPATH = "";

        /// <summary>
        /// Stores the path to the license file that the user submitted
        /// </summary>
        public static string LICENSEPATH = "";

        /// <summary>
        /// Stores the extracted offline license code that is hand over to LicenseChecks
        /// </summary>
        public static string code = "";
        #endregion

        #region Methods

        #region Properties
        /// <summary>
        /// Gets or Sets the ResultCode
        /// </summary>
        public static ResultCodes RESULT
        {
            get
            {
                return Program.result;
            }

            set
            {
                Program.result = value;
            }
        }
        #endregion

        /// <summary>
        /// Wrapper for the application start that enables us to compile in x64 version if we want
        /// to using attributes.
        /// </summary>
        /// <param name="args">The argument list handed over by cedetector</param>
        /// <returns>An exit code</returns>
        private static int mainWrapper(string[] args)
        {
            try
            {
                // Six arguments are the minimum, since indices 0 to 5 are all read below, with
                // index 4 going to Form1. A seventh, optional argument carries the proxy settings.
                if (args.Length > 5)
                {
                    PATH = args[0];
                    DESTINATION = args[1];
                    CERTIFICATEPATH = args[2];
                    LICENSEPATH = args[3];
                    // Surrounding whitespace is removed from the license code before it is handed
                    // on.
                    code = args[5].Trim();

                    // Parse the proxy settings only if we have to
                    try
                    {
                        if (args.Length > 6)
                        {
                            // The proxy argument is split on ';' and needs at least four fields,
                            // for example "host;8080;a;b". Any extra fields are ignored. With
                            // fewer than four, IsUsingProxy is left as it was.
                            string[] proxySettings = args[6].Split(';');
                            if (proxySettings.Length >= 4)
                            {
                                // The second field must be a whole number; anything else,
                                // including an empty field, leaves IsUsingProxy as it was.
                                VRLicense.LicenseService.SetProxySettings(proxySettings[0], int.Parse(proxySettings[1]), proxySettings[2], proxySettings[3]);
                                VRLicense.LicenseService.IsUsingProxy = true;
                            }
                        }
                        else
                        {
                            VRLicense.LicenseService.IsUsingProxy = false;
                        }
                        
                    }
                    catch (Exception e) when (e is FormatException || e is OverflowException)
                    {
                        ProcessException(e);
                    }
                    finally
                    {
                        // Now you can use visual styles in the application
                        Application.EnableVisualStyles();

                        // This has to be called before any window is created, so it stays ahead of
                        // the Form1 construction below.
                        Application.SetCompatibleTextRenderingDefault(false);

                        //Call CePsWACT
                        Application.Run(new Form1(args[4]));
                    }
                }                
                else
                {
                    // Procedure NotEnoughParameters

                    RESULT = ResultCodes.NotEnoughParameters;
                    writeResultCode(RESULT);
                }
            }
            catch (FileNotFoundException)
            {
                // Procedure DLLLoadError

                RESULT = ResultCodes.DLLLoadError;
                writeResultCode(RESULT);
            }
            // This returns whatever the field holds after the window closes, so a result set
            // through RESULT while Form1 runs becomes the exit code.
            return (int)result;
        }

        /// <summary>
        /// The main entry point for the application. All we need is a wrapper as we require that the dll's are loaded after the application start
        /// has taken place. Therefore we use a separate wrapper so that a missing dll can be reported as a result code.
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        [STAThread]
        static int Main(string[] args)
        {
            int successCode = 0;
            try
            {
                // Catching here as well covers a library load failure raised when mainWrapper
                // itself is prepared, before its own try block is entered.
                successCode = mainWrapper(args);
            }
            catch (FileNotFoundException)
            {
                // Procedure DLLLoadError

                RESULT = ResultCodes.DLLLoadError;
                writeResultCode(RESULT);
                successCode = (int)RESULT;
            }
            return successCode;
        }

        /// <summary>
        /// Writes the error message into the debug output stream
        /// </summary>
        /// <param name="e">The exception that has to be processed</param>
        public static void ProcessException(Exception e)
        {
            Trace.WriteLine(e.ToString());
            Trace.WriteLine(e.StackTrace);
        }

        /// <summary>
        /// Writes the result codes to the user.lif file to communicate the result to cedetector
        /// </summary>
        /// <param name="res">The result code the application calculated in its run.</param>
        public static void writeResultCode(ResultCodes res)
        {
            // Open user.lif (DeleteOnClose does not work as we manually write to it)
            string lifPath = Path.GetDirectoryName(Application.ExecutablePath);
            // This starts as null so that the finally block can tell when the stream was never
            // opened, for instance if the directory cannot be written.
            StreamWriter sw = null;

            try
            {
                // The file is written next to the executable, not in the working directory.
                // FileMode.Create replaces any earlier result, so only the latest code is kept,
                // written as its integer value, for example "-3".
                sw = new StreamWriter(new FileStream(lifPath + "\\" + RESULT_FILE, FileMode.Create));

                // Save the appropriate result
                sw.WriteLine(((int)res).ToString());
            }
            finally
            {
                // Close the result file to avoid data corruption when cedetector reads it
                if (sw != null)
                    sw.Close();
            }
        }

        /// <summary>
        /// Closes the form that has been submitted as a parameter
        /// </summary>
        /// <param name="form">The form which has to be closed.</param>
        public static void closeApplication(Form1 form)
        {
            form.Close();
        }
        #endregion
    }
}
