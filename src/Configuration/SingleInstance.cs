using System;
using System.Linq;
using System.Diagnostics;
using System.Runtime.InteropServices; // метод DLL

namespace pelvaZa.Configuration
{
    /// <summary>
    /// Detects another process with the same name and, if one has a window, brings that window to
    /// front.
    /// </summary>
    public static class SingleInstance
    {
        /// <summary>
        /// Проверка запущен ли процесс
        /// </summary>
        /// <returns></returns>
        public static bool AlreadyRunning()
        {
            // Any failure, such as access denied when reading another process, is swallowed and
            // reported as "not running".
            try
            {
                Process current = Process.GetCurrentProcess();
                // Matches only by process name, so any other executable with the same name also
                // counts as a running copy.
                Process[] processes = Process.GetProcessesByName(current.ProcessName);

                // The list includes this process, so more than one entry means another copy
                // exists.
                if (processes.Length > 1)
                {
                    Process anotherProcess = processes.FirstOrDefault(p => p.Id != current.Id);
                    if (anotherProcess != null)
                    {
                        IntPtr mainWindowHandle = anotherProcess.MainWindowHandle;
                        // A zero handle means the other process has no main window yet, or its
                        // window is hidden. True is still returned, but nothing is activated.
                        if (mainWindowHandle != IntPtr.Zero)
                        {
                            // If iconic, we really need to restore the window
                            // "And it shall be done in two steps" ;)
                            if (User32API.IsIconic(mainWindowHandle))
                            {
                                // A minimised window must be restored first, or
                                // SetForegroundWindow would activate it while it stays minimised.
                                User32API.ShowWindow(mainWindowHandle, User32API.SW_RESTORE);
                            }
                            User32API.SetForegroundWindow(mainWindowHandle);
                        }
                    }
                    // The result does not depend on whether the window was activated; only the
                    // presence of another process matters.
                    return true;
                }
            }
            catch (Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// Класс для работы с интерфейсом пользователя в ОС
        /// </summary>
        static class User32API
        {
            // Используется для восстановление свернутых окон до их последнего размера и положения
            public const int SW_RESTORE = 9;

            /// <summary>
            /// Перевод фокуса свернутого окна на экран немедленно.
            /// </summary>
            /// <param name="hWnd">дескриптор проверяемого окна.</param>
            [DllImport("user32.dll")]
            public static extern bool SetForegroundWindow(IntPtr hWnd);

            /// <summary>
            /// Метод, проверяющий находится ли окно в свернутом состоянии.
            /// </summary>
            /// <param name="hWnd">дескриптор проверяемого окна.</param>
            /// <returns>Если параметр окна свернут, то возвращаемое значение не равно нулю; в противном случае возвращаемое значение равно нулю.</returns>
            [DllImport("user32.dll")]
            public static extern bool IsIconic(IntPtr hWnd);

            /// <summary>
            /// Отображение или сокрытие окна.
            /// </summary>
            /// <param name="hWnd">дескриптор окна.</param>
            /// <param name="nCmdShow">Метод, описывает способ, которым будет показано окно;</param>
            /// <returns>Если функция завершается успешно, возвращаемое значение представляет собой предыдущее значение состояния видимости заданного окна.</returns>
            [DllImport("user32.dll")]
            public static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);
        }
    }
}
