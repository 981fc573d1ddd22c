using System;
using System.Globalization;
using System.IO;
using System.Diagnostics;
using GALRALIX;
using System.Threading;
using System.Runtime.InteropServices;
using Microsoft.Office.Interop.Excel;


namespace Utils
{
    /// <summary>
    /// Some useful methods for worknig with Ms Excel
    /// </summary>
    public class ExcelUtils
    {
        /// <summary>
        /// Represents the minimum supported version of Ms Excel
        /// </summary>
        private const int minimumSupportedExcelVer_ = 12;

        /// <summary>
        /// The method retrieves the CLSID of the ProgID that is passed as a parameter
        /// </summary>
        /// <param name="lpszProgID">The string containing the ProgID</param>
        /// <param name="pclsid">Receives a pointer to a buffer containing the CLSID</param>
        /// <returns>Result Code</returns>
        [DllImport("ole32.dll")]
        private static extern int CLSIDFromProgID([MarshalAs(UnmanagedType.LPWStr)] string lpszProgID, out Guid pclsid);

        /// <summary>
        /// Checking whether Ms Excel and Interop library are installed on the system
        /// </summary>
        public static void CheckIfExcelIsInstalled()
        {
            // CLSIDFromProgID returns 0 on success; any other HRESULT means the ProgID is not
            // registered.
            Guid guid = new Guid();

            //The method retrieves the CLSID of the ProgID that is passed as a parameter
            if (CLSIDFromProgID("Excel.Application", out guid) != 0)
            {
                Trace.WriteLine("Error Generating XLS report. Ms Excel is not installed.");
                throw new Exception(GALRALIX.ResourceManager.Instance.GetString("Excel.NotInstalled"));
            }

            // Excel Interop Version
            string assemblyFolder = Environment.GetEnvironmentVariable("SystemRoot") + "\\assembly\\";
            string interopFileName = "Microsoft.Office.Interop.Excel.dll";
            // Searches the whole GAC folder tree recursively for the interop assembly, which can
            // be slow.
            string[] dllFiles = Directory.GetFiles(assemblyFolder, interopFileName, SearchOption.AllDirectories);

            if (dllFiles.Length == 0)
            {
                Trace.WriteLine("Error Generating XLS report. Microsoft.Office.Interop.Excel.dll is not installed.");
                throw new Exception(GALRALIX.ResourceManager.Instance.GetString("Excel.Interop.NotInstalled"));
            }
        }

        /// <summary>
        /// Checks the version of the installed Microsoft Excel type library
        /// </summary>
        public static void CheckExcelVersion()
        {
            // Create an Excel application instance
            Microsoft.Office.Interop.Excel.Application excel = new ApplicationClass();

            // The check runs in en-US; Excel is quit and released and the caller's culture put
            // back whether it passes or throws.
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
            try
            {
                CheckExcelVersion(excel.Version);
            }
            finally
            {
                if (excel != null)
                {
                    // Shutdown Excel Instance
                    excel.Quit();
                    Marshal.ReleaseComObject(excel);
                }
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        /// <summary>
        /// Checks the version of the installed Microsoft Excel type library
        /// </summary>
        /// <param name="excelVersion">Represents the version of the installed Microsoft Excel type library</param>
        protected static void CheckExcelVersion(string excelVersion)
        {
            // Extract the whole numbers of the installed Excel version
            // to avoid unnecessary string parsings
            string major = excelVersion.Substring(0, excelVersion.IndexOf('.'));
            try
            {
                // Check if the extracted version of Excel is supported by Excel Interop
                if (Convert.ToInt32(major) < minimumSupportedExcelVer_)
                {
                    throw new Exception(GALRALIX.ResourceManager.Instance.GetString("ReportExcel.ErrorMessage.NotSuppotredVersion"));
                }
            }
            catch (FormatException e)
            {
                Trace.WriteLine("Input string is not a sequence of digits.");
                Trace.WriteLine(e.Message);
                Trace.WriteLine(e.StackTrace);
                throw;
            }
            catch (OverflowException e)
            {
                Trace.WriteLine("The number cannot fit in an Int32.");
                Trace.WriteLine(e.Message);
                Trace.WriteLine(e.StackTrace);
                throw;
            }
        }
    }
}
