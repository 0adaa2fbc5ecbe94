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
            byte[] txt2 = System.Text.Encoding.ASCII.GetBytes(text.Replace("\r", ""));

            MainWindow.deviceData.mCommentList.Clear();

            for (int i = 0; i < txt2.Length; i += 24)
            {
                byte[] Splittext;

                if ((txt2.Length - i) >= 24)
                {
                    Splittext = new byte[24];
                }
                else
                {
                    Splittext = new byte[txt2.Length - i];
                }
                Array.Copy(txt2, i, Splittext, 0, Splittext.Length);
                Comment comment = new Comment();
                comment.mComment = System.Text.Encoding.ASCII.GetString(Splittext);
                MainWindow.deviceData.mCommentList.Add(comment);
            }


            this.Close();
        }
    }
}
