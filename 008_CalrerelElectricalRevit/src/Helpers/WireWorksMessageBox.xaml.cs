using System.Collections.Generic;
using System.Windows;

namespace Calrerel.Electrical.Revit.Helpers
{
    /// <summary>
    /// A message box that lists items under a header, with Yes/No or OK buttons; Result holds the
    /// button clicked (None when the window is closed otherwise).
    /// </summary>
    public partial class WireWorksMessageBox : Window
    {
        public MessageBoxResult Result { get; private set; } = MessageBoxResult.None;

        public WireWorksMessageBox(string title, string header, List<string> items, bool yesNo, string footer)
        {
            InitializeComponent();
            Title = title;
            HeaderTextBlock.Text = header;
            ItemsListBox.ItemsSource = items;
            FooterTextBlock.Text = footer;

            YesButton.Visibility = yesNo ? Visibility.Visible : Visibility.Collapsed;
            NoButton.Visibility = yesNo ? Visibility.Visible : Visibility.Collapsed;
            OkButton.Visibility = yesNo ? Visibility.Collapsed : Visibility.Visible;
            WindowOwnerHelper.SetOwnerToApplicationWindow(this);
        }

        private void YesButton_Click(object sender, RoutedEventArgs e)
        {
            Result = MessageBoxResult.Yes;
            Close();
        }

        private void NoButton_Click(object sender, RoutedEventArgs e)
        {
            Result = MessageBoxResult.No;
            Close();
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            Result = MessageBoxResult.OK;
            Close();
        }
    }
}
