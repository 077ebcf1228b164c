using System.IO;

namespace DisXBut
{
    /// <summary>
    /// Entry point; DOSBox is started only when the single argument "$" is given.
    /// </summary>
    class Program
    {
        private const string SAFETY_CHARACTER = "$";
        private static string m_safetyLock;
        private static string m_errorMessage;
        private static bool m_safeMode;

        /// <summary>
        /// The INI file is looked up next to the executable, not in the working directory.
        /// </summary>
        static void Main(string[] args)
        {
            // убедитесь, что используются полные пути
            // make sure that you are using full paths
            string processFileName = System.Reflection.Assembly.GetEntryAssembly().Location;
            // если вы получаете полный путь к исполняемому файлу
            // then, You should get the executable file's full path
            string processPath = Path.GetDirectoryName(processFileName);
            // files must be in the same folder
            string configFileName = Path.Combine(processPath, DOSBoxServices.CONFIG_FILE_NAME);
            // проверьте, что INI-файл существует в той же папке
            // and then check the config file in the same folder
            if (!CheckConfigFileExists(configFileName))
            {
                // если нет, то работайте в безопасном режиме
                // safe mode if the config file isn't in the folder
                m_safeMode = true;
                // разыменовать ссылку, чтобы не путаться при создании нового объекта
                // dereference
                configFileName = null;
            }
            
            // параметр безопасности ($) должен быть единственным параметром
            // the $ sign is required as the only param
            if (args.Length == 1)
            {
                m_safetyLock = args[0];
                if (IsSafetyLock(m_safetyLock))
                {
                    // configFileName is null only in safe mode, where the constructor ignores it.
                    DOSBoxServices dbs = new DOSBoxServices(m_safeMode, configFileName);
                    // start executable file
                    dbs.StartDOSBox();
                    return;
                }
                else
                {
                    // если параметры некорректны, то выводим сообщение об ошибке и выходим из программы
                    // if params are incorrect then error message about the security and quit
                    m_errorMessage = "Chybný parametr!";
                    // Returning normally from Main gives exit code 0 even on this error.
                    ErrorLog.ShowErrorMessage(m_errorMessage);
                    return;
                }
            }
            else
            {
                // то же самое, если передались неверные параметры
                // message about wrong params
                m_errorMessage = "Chybný počet parametrů!";
                // Zero or several arguments both land here, and the exit code is also 0.
                ErrorLog.ShowErrorMessage(m_errorMessage);
                return;
            }
        }

        // out safety lock method
        private static bool IsSafetyLock(string value)
        {
            // Exact match only; "$$" or "$ " is rejected.
            return (value == SAFETY_CHARACTER);
        }

        private static bool CheckConfigFileExists(string fileName)
        {
            // File.Exists returns false instead of throwing for missing or inaccessible paths.
            return File.Exists(fileName);
        }
    }
}
