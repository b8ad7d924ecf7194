/*
 * Starts the WPF application on an STA thread, showing MainWindow.
 */
using System;
using System.Windows;

namespace PDFKitProWpf
{
    public class Program
    {
        [STAThread]
        public static void Main()
        {
            var app = new Application();
            app.Run(new MainWindow());
        }
    }
}
