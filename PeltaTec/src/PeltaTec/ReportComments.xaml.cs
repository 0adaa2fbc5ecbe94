using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using Obvaza.Bluetooth;

namespace PeltaTec
{
    /// <summary>
    /// Interaction logic for ReportComments.xaml
    /// </summary>
    public partial class ReportComments : Window
    {
        public ReportComments()
        {
            InitializeComponent();

            EditComments.Text = "";

            for (int i = 0; i < MainWindow.deviceData.mCommentList.Count; i++)
            {
                String temp = MainWindow.deviceData.mCommentList[i].mComment;
                EditComments.Text += temp;
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void AcceptButton_Click(object sender, RoutedEventArgs e)
        {
            string text;

            text = EditComments.Text;
            byte[] asciiBytes = System.Text.Encoding.ASCII.GetBytes(text.Replace("\r", ""));

            MainWindow.deviceData.mCommentList.Clear();

            for (int i = 0; i < asciiBytes.Length; i += 24)
            {
                byte[] chunk;

                if ((asciiBytes.Length - i) >= 24)
                {
                    chunk = new byte[24];
                }
                else
                {
                    chunk = new byte[asciiBytes.Length - i];
                }
                Array.Copy(asciiBytes, i, chunk, 0, chunk.Length);
                Comment comment = new Comment();
                comment.mComment = System.Text.Encoding.ASCII.GetString(chunk);
                MainWindow.deviceData.mCommentList.Add(comment);
            }


            this.Close();
        }
    }
}
