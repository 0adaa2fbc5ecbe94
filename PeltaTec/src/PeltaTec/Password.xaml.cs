using System;
using System.Windows;
using System.Windows.Controls;

namespace PeltaTec
{
    /// <summary>
    /// Interaction logic for Password.xaml
    /// </summary>
    public partial class Password : Window
    {
        public Password()
        {
            Window window = System.Windows.Application.Current.MainWindow;
            InitializeComponent();
            this.ResizeMode = System.Windows.ResizeMode.NoResize;
            this.ContentRendered += Password_ContentRendered; ;
            this.Left = window.Left + (window.Width - this.ActualWidth) / 2;
            this.Top = window.Top + 70;
        }

        void Password_ContentRendered(object sender, EventArgs e)
        {
            passwordBox.SelectAll();
            passwordBox.Focus();
        }

        private void Connect_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            this.Close();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }
    }
}
