using System;
using System.Runtime.InteropServices;

namespace pelvaZa.Configuration
{
    /// <summary>
    /// DLL-методы для работы с ОС
    /// </summary>
    public class User32API
    {
        // Используется для восстановление свернутых окон до их последнего размера и положения
        public const int SW_RESTORE = 1;

        /// <summary>
        /// Метод, проверяющий находится ли окно в свернутом состоянии.
        /// </summary>
        /// <param name="hWnd">дескриптор проверяемого окна.</param>
        /// <returns>Если параметр окна свернут, то возвращаемое значение не равно нулю; в противном случае возвращаемое значение равно нулю.</returns>
        [DllImport("User32.dll")]
        public static extern bool IsIconic(IntPtr hWnd);

        /// <summary>
        /// Перевод фокуса свернутого окна на экран немедленно.
        /// </summary>
        /// <param name="hWnd">дескриптор проверяемого окна.</param>
        [DllImport("User32.dll")]
        public static extern bool SetForegroundWindow(IntPtr hWnd);

        /// <summary>
        /// Отображение или сокрытие окна.
        /// </summary>
        /// <param name="hWnd">дескриптор окна.</param>
        /// <param name="nCmdShow">Метод, описывает способ, которым будет показано окно;
        /// </param>
        /// <returns>Если функция завершается успешно, возвращаемое значение представляет собой  предыдущее значение состояния видимости заданного окна.</returns>
        [DllImport("User32.dll")]
        public static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

    }
}
