using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.IO;

namespace DisXBut
{
    /// <summary>
    /// Launches DOSBox, removes the last entry of its window system menu and moves the window,
    /// using settings from the INI file or built-in defaults.
    /// </summary>
    public class DOSBoxServices
    {
        /// <summary>
        /// Win32 flag that makes RemoveMenu read the position argument as a zero-based item index,
        /// not a command ID.
        /// </summary>
        private const int MF_BYPOSITION = 0x400;
        /// <summary>
        /// Milliseconds to wait after starting DOSBox; also the upper bound accepted from the INI
        /// file.
        /// </summary>
        public const int PROCESS_TIMEOUT = 1000;
        public const int X_POSITION = 75;
        public const int Y_POSITION = 25;
        public const string CONFIG_FILE_NAME = "DISXBUT.INI";
        public const string DOSBOX_PATH = "dosbox";
        public const string BACKSLASH_CHAR = "\\";
        public const int X_LIMIT = 500;
        public const int Y_LIMIT = 500;
        public const int TIMEOUT_LIMIT = 15000;
        private System.Diagnostics.Process m_dosBoxProcess;
        private string m_dosBoxPath;
        private string m_shellArguments;
        private int m_processTimeout, m_xPosition, m_yPosition;

        // property for ini file with path
        public string IniFilePath { get; set; }
        /// <summary>
        /// INI lines in order: X, Y, timeout in ms, DOSBox path, optional command-line arguments.
        /// </summary>
        private List<string> ParamsList = new List<string>();

        // удалить элемент из меню окна
        // this section code is to delete the window system menu
        [DllImport("User32", EntryPoint = "RemoveMenu")]
        private static extern int RemoveMenu(IntPtr hMenu, int nPosition, int wFlags);

        // получить дескриптор системного меню окна
        // section code to delete system window menu
        [DllImport("User32", EntryPoint = "GetSystemMenu")]
        private static extern IntPtr GetSystemMenu(IntPtr hWnd, bool bRevert);

        // получить количество вложенных элементов в основном меню
        [DllImport("User32", EntryPoint = "GetMenuItemCount")]
        private static extern int GetMenuItemCount(IntPtr hMenu);

        // эта функция изменяет положения окна
        [DllImport("User32.dll", CharSet = CharSet.Auto, ExactSpelling = true)]
        private static extern bool MoveWindow(IntPtr hWnd, int x, int y, int cx, int cy, bool repaint);

        // размеры окна, чтобы при перемещении их не менять
        [DllImport("User32.dll")]
        private static extern bool GetWindowRect(IntPtr hWnd, out RECT lpRect);

        /// <summary>
        /// Sequential layout keeps the Left, Top, Right, Bottom order that GetWindowRect writes
        /// into.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct RECT { public int Left, Top, Right, Bottom; }

        // если INI-файла нет, то запускаем класс с настройками по умолчанию
        // safety lock mode to set default parameters
        public DOSBoxServices(bool safeMode, string iniFilePath)
        {
            // In safe mode the path argument is ignored and IniFilePath stays null.
            if (safeMode)
            {
                SetDefaultValues();
            }
            else
            {
                // получаем путь до INI-файла и запускаем метод загрузки значений
                IniFilePath = iniFilePath;
                // загружаем данные из ini-файла
                LoadValuesFromIni(iniFilePath);
            }
        }
        public void StartDOSBox()
        {
            m_dosBoxProcess = new System.Diagnostics.Process();
            try
            {
                // сюда целиком посылаем параметры запуска DOSBox
                // use full params variable
                m_dosBoxProcess.StartInfo.FileName = m_dosBoxPath;
                // аргументы запуска
                // commandline args
                m_dosBoxProcess.StartInfo.Arguments = m_shellArguments;
                // запускаем окно
                // starts DOSBox process main window
                m_dosBoxProcess.Start();

                // спим TIMEOUT миллисекунд
                //sleep for ms timeout
                System.Threading.Thread.Sleep(m_processTimeout);

                // удаляем системное меню окна
                // template code from the internet to delete the system menu
                IntPtr hMenu = GetSystemMenu(m_dosBoxProcess.MainWindowHandle, false);
                // The sleep above gives DOSBox time to create its main window; until then
                // MainWindowHandle is zero. Count minus one is the last item's index, e.g. seven
                // items give position 6.
                int lastItemPosition = GetMenuItemCount(hMenu) - 1;
                RemoveMenu(hMenu, lastItemPosition, MF_BYPOSITION);
                // перемещаем окно согласно координатам
                // moves a DOSBox window to the configured position
                // keeping its size
                RECT rect;
                GetWindowRect(m_dosBoxProcess.MainWindowHandle, out rect);
                // Width and height come from the current rectangle, so only the position changes;
                // e.g. Left 100 and Right 740 give width 640.
                MoveWindow(m_dosBoxProcess.MainWindowHandle, m_xPosition, m_yPosition, rect.Right - rect.Left, rect.Bottom - rect.Top, true);
            }
            catch (Exception ex)
            {
                // показываем ошибку
                ErrorLog.ShowErrorMessage(ex.Message);
                // Any failure while starting or adjusting the window shows the message, then ends
                // the program with exit code 1.
                Environment.Exit(1);
            }
        }

        // это функция для задания установок по умолчанию
        public void SetDefaultValues()
        {
            // X positioin of the window
            m_xPosition = X_POSITION;
            // Y position of window
            m_yPosition = Y_POSITION;
            // timeout of the launching DOSBox process
            m_processTimeout = PROCESS_TIMEOUT;
            // DOSBox found on the PATH
            m_dosBoxPath = DOSBOX_PATH;
        }

        // загрузка значений из INI-файла
        private void LoadValuesFromIni(string fileName)
        {
            // An IOException only shows its message; any other failure here, such as a missing
            // file, falls back to the defaults.
            try
            {
                StreamReader reader = new StreamReader(fileName);
                // initialize buffer
                while (reader.Peek() >= 0)
                { // fill him
                    // Peek returns -1 only at end of stream, so empty lines are stored too and
                    // keep the line positions intact.
                    ParamsList.Add(reader.ReadLine());
                }
                reader.Close();
                // проверяем количество строк в файле
                // at least 4 lines are required
                if (ParamsList.Count < 4)
                {
                    // Fewer than four lines ends the program with exit code 1 before any value is
                    // applied.
                    ErrorLog.ShowErrorMessage("Soubor " + this.IniFilePath + " je pravděpodobně poškozen.");
                    // и выходим из приложения
                    Environment.Exit(1);
                }
                else
                {
                    // выполняем проверку каждого значения
                    SetParams();
                }
            }
            catch (IOException ex)
            { // файл недоступен или заблокирован
                // show the read error
                ErrorLog.ShowErrorMessage(ex.Message);
            }
            catch
            { // файл не существует
                // ini-file not found
                SetDefaultValues();
            }
        }

        // read file's linelist
        private void SetParams()
        {
            // сдвиг по координатам X
            // coord offset x
            m_xPosition = GetMoveValue(ParamsList[0], X_POSITION);
            // сдвиг по координатам Y
            // coord offset y
            m_yPosition = GetMoveValue(ParamsList[1], Y_POSITION);
            // таймаут перед запуском DOS Box
            // загрузочный тайм-аут
            m_processTimeout = GetTimeOutValue(ParamsList[2]);
            // путь к DOSBOX.EXE
            m_dosBoxPath = ParamsList[3].Trim();
            // аргументы командной строки
            // optional param, with shell args
            if (ParamsList.Count == 5)
            {
                // Arguments are taken only when the file has exactly five lines; otherwise
                // m_shellArguments keeps its previous value, null by default.
                m_shellArguments = ParamsList[4].Trim();
            }
        }

        // получаем количество строк
        // get the file's row lines
        private int GetLinesCount(string fileName)
        {
            // Any read failure returns 0, so a missing file and an empty one give the same result.
            try
            {
                int resultLinesCount = 0;
                StreamReader reader = new StreamReader(fileName);
                while (reader.ReadLine() != null)
                {
                    resultLinesCount += 1;
                }
                reader.Close();
                return resultLinesCount;
            }
            catch
            {
                return 0;
            }
        }

        // получить значения таймаута
        // get the timeout value
        private int GetTimeOutValue(string value)
        {
            int i = 0;
            // Text that does not parse as an integer gives the 1000 ms default.
            if (!Int32.TryParse(value, out i))
            {
                return PROCESS_TIMEOUT;
            }
            // check the correct limits
            if (Int32.Parse(value) >= 0 && Int32.Parse(value) <= 1000)
            {
                // Only 0 through 1000 inclusive is kept; 1500 or -5 give the 1000 ms default.
                return Int32.Parse(value);
            }
            else
            {
                return PROCESS_TIMEOUT;
            }
        }

        // get the offset value
        private int GetMoveValue(string value, int defaultPosition)
        {
            int i = 0;
            // The exact text "0" counts as unset and gives the default position.
            if (!Int32.TryParse(value, out i) || value == "0")
            {
                return defaultPosition;
            }
            // check the correct limits
            if (Int32.Parse(value) >= 0 && Int32.Parse(value) <= 500)
            {
                // Values up to 500 are kept; 600 or -3 give the default position.
                return Int32.Parse(value);
            }
            else
            {
                return defaultPosition;
            }
        }
    }
}
