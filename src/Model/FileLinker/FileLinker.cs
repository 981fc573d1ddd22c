using System;
using System.Text;
using System.Runtime.InteropServices;


namespace Model.FileLinker
{
    /// <summary>
    /// Данный класс является оберткой для неуправляемой DLL, 
    /// написанной на C++, которая выполняет нужные операции с линком файлов.
    /// </summary>
    public static class FileLinker
    {
        #region Definitions


        /// <summary>
        /// Capacity given to the link buffer; the native helper is expected to write a path that
        /// fits.
        /// </summary>
        const int MAX_PATH = 260;
        /// <summary>
        /// Any character above this code counts as non-ANSI and is the only case that asks the
        /// native helper for a link.
        /// </summary>
        const int MAX_ASCII_CODE = 255;

        /// <summary>
        /// Типы возвращаемых состояний, связанные с
        /// поддержкой линков.
        /// </summary>
        public enum FileLinkSupportedStatus
	    {
            flSupportedOK = 0,
            flUnsupportedOS = 1,
            flUnsupportedVolume = 2,
            flUnknownError = 3
	    };
        
        #endregion
       /// <summary>
       /// Функция из неуправляемой DLL, возвращающая для получения линка
       /// по взданному пути.
       /// </summary>
       /// <param name="caseFileName"></param>
       /// <param name="linkFileName"></param>
       /// <returns></returns>
        [DllImport("FileLink.dll")]
        private static extern bool GetFileLink(
            [MarshalAs(UnmanagedType.LPWStr)] StringBuilder caseFileName,
            [MarshalAs(UnmanagedType.LPWStr)] StringBuilder linkFileName);

        /// <summary>
        /// Функция из неуправляемой DLL, предназначенная для удаления линка
        /// </summary>
        /// <param name="linkFileName"></param>
        /// <returns></returns>
        [DllImport("FileLink.dll")]
        private static extern bool DeleteFileLink(
            [MarshalAs(UnmanagedType.LPWStr)] StringBuilder linkFileName);


        /// <summary>
        /// Функция из неуправляемой DLL,возвращающая значение, 
        /// определяющие поддержку линков в файловой системе он 
        /// результирующую операционную систему.
        /// </summary>
        /// <returns></returns>
        [DllImport("FileLink.dll")]
        private static extern int CheckLinksSupported();

       /// <summary>
       /// Признак того, что последний получаемый линк - линк в юникоде.
       /// </summary>
        private static Boolean isUnicodePath_ = false;

       /// <summary>
       /// Путь полученного последним линка.
       /// </summary>
        private static String linkPath_ = string.Empty;

        private static String sourcePath_ = string.Empty;
        
        /// <summary>
        /// Получение линка.
        /// </summary>
        /// <param name="path"></param>
        /// <param name="link"></param>
        /// <returns></returns>
        public static bool GetFileLink(String path, out String link)
        {
          // Only one link is remembered: it is returned for the path it was made for; a link to
          // another path is deleted first.
          if (linkPath_ != string.Empty)
           {
              if (path == sourcePath_)
              {
                  link = linkPath_;
                  return true;
              }
              DeleteFileLink();
           }

          StringBuilder linkFileName = new StringBuilder(MAX_PATH);            

          // A path made only of characters up to 255 is returned unchanged and the result is
          // false.
          foreach (char ch in path)
	      {
              if (ch > MAX_ASCII_CODE)
              {
                  // Only the first non-ANSI character triggers the native call; if it fails, the
                  // loop stops and the original path is returned.
                  if (GetFileLink(new StringBuilder(path), linkFileName))
                  {
                      link = linkFileName.ToString();
                      linkPath_ = link;
                      sourcePath_ = path;
                      isUnicodePath_ = true;
                      return true;
                  }

                  break;
              }
	      }
          
          link = path;
          return false;
        }

        /// <summary>
        /// Удаление линка, путь к которому возвращал GetFileLink.
        /// </summary>
        /// <returns></returns>
        public static bool DeleteFileLink()
        {

            // Only links made by GetFileLink for a Unicode path are deleted; the cached path is
            // kept if the native delete fails.
            if (isUnicodePath_ && linkPath_ != null)
            {
                if (DeleteFileLink(new StringBuilder(linkPath_)))
                {
                    isUnicodePath_ = false;
                    linkPath_ = string.Empty;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Проверка поддержки линков файловой системой и операционной системой.
        /// </summary>
        /// <returns></returns>
        public static FileLinkSupportedStatus CheckLinksSupportedManaged()
        {
            // The native integer is cast directly, so a value outside 0 to 3 gives an unnamed enum
            // value.
            return (FileLinkSupportedStatus) CheckLinksSupported();
        }
    }
}
