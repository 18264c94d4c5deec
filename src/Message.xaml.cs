/*
 * Shows a modal message in one of two modes: a plain notice with a Close button, or a yes/no
 * question. The caller sets MessageBoxType and MessageText before ShowDialog. Close and Yes
 * produce a true result and No a false one, which EncryplixBase.ShowMessage passes back to its
 * callers.
 */
using System.Windows;

namespace Cryplix
{
    /// <summary>
    /// Тип диалога.
    /// </summary>
    public enum MessageBoxType
    {
        // простое сообщение
        Message = 0,
        // сообщение с заданием вопроса
        Question = 1
    }

    /// <summary>
    /// Открывает сообщения на экран.
    /// </summary>
    public partial class Message : Window
    {
        public string MessageText
        {
            // The text lives only in the tbMessageText control, with no separate field behind it.
            get { return this.tbMessageText.Text; }
            set { this.tbMessageText.Text = value; }
        }

        public MessageBoxType messageBoxType;
        public MessageBoxType MessageBoxType
        {
            get 
            { 
                return this.messageBoxType; 
            }
            set
            {
                this.messageBoxType = value;
                // Message keeps the button layout defined in the XAML. Question hides Close and
                // shows Yes and No, and nothing restores the first layout if the type is switched
                // back.
                switch (this.messageBoxType)
                {
                    case MessageBoxType.Message:
                        return;
                    case MessageBoxType.Question:
                        VisibilityButton(Visibility.Hidden, Visibility.Visible, Visibility.Visible);
                        return;
                }
            }
        }

        #region Constructor
        
        public Message()
        {
            InitializeComponent();
            this.Focus();
        }

        #endregion

        #region Personal methods
        
        /// <summary>
        /// Обработка кнопки ЗАКРЫТЬ. Закрывает сообщения.
        /// </summary>
        private void bClose_Click(object sender, RoutedEventArgs e)
        {
            // A true result makes a notice count as acknowledged for the caller of ShowDialog.
            this.DialogResult = true;
            this.Close();
        }

        /// <summary>
        /// Обработка кнопки ДА. Закрывает сообщение.
        /// </summary>
        private void bYes_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            this.Close();
        }

        /// <summary>
        /// Обработка кнопки НЕТ. Закрывает сообщение.
        /// </summary>
        private void bNo_Click(object sender, RoutedEventArgs e)
        {
            // The false result is what makes the cancel prompts in the main window leave the run
            // going.
            this.DialogResult = false;
            this.Close();
        }

        #endregion

        #region Global functions
        
        private void VisibilityButton(Visibility bcls, Visibility byes, Visibility bno)
        {
            bClose.Visibility = bcls;
            bYes.Visibility = byes;
            bNo.Visibility = bno;
        }

        #endregion
    }
}
