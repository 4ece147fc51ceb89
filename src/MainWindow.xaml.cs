/*
 * Window that lets the user pick one or more level data files, choose an output style (Level, Room
 * or Shell) and room exits, and converts each file to a Lua script below the executable's Scripts
 * folder. The search button stores the chosen paths in fileArray. The convert button confirms,
 * then runs btnConvert_V2 on each path, which builds the output path in OutputTextBox, checks it
 * and calls the matching Converter method. The direction checkboxes feed roomFilePathGenerate,
 * which both previews the room folder in test_label and places room output.
 */
using Microsoft.Win32;
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;

namespace ZeroToLua
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Replaced after every converted file, since a Converter keeps its object list and count
        /// between calls.
        /// </summary>
        Converter toCon;
        /// <summary>
        /// Paths from the last accepted file dialog; null until one is accepted.
        /// </summary>
        string[] fileArray;
        public MainWindow()
        {
            InitializeComponent();
            toCon = new Converter();

            // Shows the folder holding the running executable.
            InputTextBox.Text = System.IO.Path.GetDirectoryName( System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName);
        }

        private void btnSearchFile_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog ops = new OpenFileDialog();

            ops.DefaultExt = ".data";
            ops.Filter = "Zero Level Data (.data)|*.data";
            ops.Multiselect = true;
            ops.InitialDirectory = System.IO.Path.GetDirectoryName(System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName);

            // Display OpenFileDialog by calling ShowDialog method
            Nullable<bool> result = ops.ShowDialog();

            // Get the selected file names
            if (result == true)
            {
                // A cancelled dialog leaves the previous selection in place.
                fileArray = ops.FileNames;
            }

        }

        /// <summary>
        /// Converts one file. OutputTextBox serves as the working buffer for the output path, so
        /// its text is rebuilt from the executable folder on every call. For Forest.Level.data the
        /// result ends in Scripts\levels\Forest\layer1.lua, or, for a room with N and S checked,
        /// Scripts\LevelGeneration\Rooms\2\NS\Forest.lua.
        /// </summary>
        private void btnConvert_V2(string input)//Should be a file path
        {
            toCon.bFix = (bool)galvotiaFix.IsChecked;

            string _fileName = System.IO.Path.GetFileName(input);

            string currPath = System.IO.Path.GetDirectoryName(System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName);
            OutputTextBox.Text = currPath + @"\Scripts\";

            ComboBoxItem item = (ComboBoxItem)styleDropDown.SelectedItem;
            if((string)item.Content == "Room")
            {
                OutputTextBox.Text += @"LevelGeneration\Rooms\" + roomFilePathGenerate();
            }

            // Checked before the file name is added, so for rooms the direction folder must
            // already exist; level and shell need only Scripts, since their subfolder is created
            // below.
            if (!System.IO.Directory.Exists(OutputTextBox.Text))
            {
                MessageBox.Show("Failed convertion! Please check the path as it doesn't exist\n" + "Path:\n"+OutputTextBox.Text, "Failure", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            // Both names below drop the 11 characters of ".Level.data", so a shorter name can't be
            // converted.
            if (_fileName.Length < 11)
            {
                MessageBox.Show("Failed convertion! The file name is too short\n" + "File:\n" + input, "Failure", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            if ((string)item.Content == "Room")
            {
                OutputTextBox.Text += _fileName.Substring(0, _fileName.Length - 11) + ".lua";
            }
            else
            {
                OutputTextBox.Text += @"levels\" + _fileName.Substring(0, _fileName.Length - 11);
                // Creates levels\<name> and any missing parents; an existing folder is accepted.
                System.IO.Directory.CreateDirectory(OutputTextBox.Text);

                OutputTextBox.Text += @"\layer1.lua";
            }

            // A style other than the three listed reaches the failure message below, after the
            // folder step above has already run.
            if ((string)item.Content == "Level")
            {
                toCon.ConvertToLevel(input, OutputTextBox.Text);
            }
            else if ((string)item.Content == "Room")
            {
                toCon.ConvertToRoom(input, OutputTextBox.Text);
            }
            else if ((string)item.Content == "Shell")
            {
                toCon.ConvertToShell(input, OutputTextBox.Text);
            }
            else
            {
                MessageBox.Show("Failed convertion!", "Failure", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            // A fresh converter makes the next file start with no collected objects; the early
            // returns above skip this but have read nothing.
            toCon = new Converter();
        }

        /// <summary>
        /// Does nothing until files have been chosen.
        /// </summary>
        private void btnConvert_Click(object sender, RoutedEventArgs e)
        {
            if (fileArray == null)
            {
                return;
            }

            //Check user, then convert and save each file one by one in the array
            MessageBoxResult result = MessageBox.Show("You are about to convert and save: " + fileArray.Length + " files!", "Are you sure", MessageBoxButton.YesNo);

            if (result == MessageBoxResult.No)
            {
                return;
            }
            else
            {

                // A failure message for one file does not stop the loop, and the final success
                // message still appears.
                foreach (string file in fileArray)
                {
                    btnConvert_V2(file);
                }
            }
            MessageBox.Show("Finished convertion!", "Success", MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }

        /// <summary>
        /// Returns the room subfolder as the number of checked directions followed by their
        /// letters: N and W checked gives "2\NW\", none gives "0\" and all four give "4\NESW\".
        /// </summary>
        private string roomFilePathGenerate()
        {
            int numOfTrue = 0;
            if((bool)N_CheckBox.IsChecked)
            {
                numOfTrue++;
            }
            if((bool)E_CheckBox.IsChecked)
            {
                numOfTrue++;
            }
            if((bool)S_CheckBox.IsChecked)
            {
                numOfTrue++;
            }
            if((bool)W_CheckBox.IsChecked)
            {
                numOfTrue++;
            }

            string buildString = "";

            if(numOfTrue == 0)
            {
                buildString = @"0\";
            }
            else if(numOfTrue == 1)
            {
                buildString = @"1\" + check1Room() + @"\";
            }
            else if(numOfTrue == 2)
            {
                buildString = @"2\" + check2Room() + @"\";
            }
            else if(numOfTrue == 3)
            {
                buildString = @"3\" + check3Room() + @"\";
            }
            else if(numOfTrue == 4)
            {
                buildString = @"4\NESW\";
            }

            return buildString;
        }

        /// <summary>
        /// Returns the single checked direction, testing N, E, S and W in that order.
        /// </summary>
        private string check1Room()
        {
            if((bool)N_CheckBox.IsChecked)
            {
                return "N";
            }
            else if((bool)E_CheckBox.IsChecked)
            {
                return "E";
            }
            else if((bool)S_CheckBox.IsChecked)
            {
                return "S";
            }
            else if((bool)W_CheckBox.IsChecked)
            {
                return "W";
            }

            return "";
        }

        /// <summary>
        /// Called only with exactly two boxes checked, so each of the six pairs reaches one fixed
        /// name; N with E gives "NE", not "EN".
        /// </summary>
        private string check2Room()
        {
            if((bool)N_CheckBox.IsChecked)
            {
                if((bool)S_CheckBox.IsChecked)
                {
                    return "NS";
                }
                else if((bool)W_CheckBox.IsChecked)
                {
                    return "NW";
                }
                else if((bool)E_CheckBox.IsChecked)
                {
                    return "NE";
                }
            }
            if((bool)E_CheckBox.IsChecked)
            {
                if((bool)S_CheckBox.IsChecked)
                {
                    return "ES";
                }
                else if((bool)W_CheckBox.IsChecked)
                {
                    return "EW";
                }
            }
            if((bool)S_CheckBox.IsChecked)
            {
                if((bool)W_CheckBox.IsChecked)
                {
                    return "SW";
                }
            }

            return "";
        }

        /// <summary>
        /// With three boxes checked and N unchecked, only E, S and W remain, so the else branch
        /// returns "ESW" without testing; the other three triples all contain N.
        /// </summary>
        private string check3Room()
        {
            if((bool)N_CheckBox.IsChecked)
            {
                if((bool)E_CheckBox.IsChecked)
                {
                    if((bool)S_CheckBox.IsChecked)
                    {
                        return "NES";
                    }
                    else if((bool)W_CheckBox.IsChecked)
                    {
                        return "NEW";
                    }
                }
                if((bool)S_CheckBox.IsChecked)
                {
                    if((bool)W_CheckBox.IsChecked)
                    {
                        return "NSW";
                    }
                }
            }
            else
            {
                return "ESW";
            }

            return "";
        }

        /// <summary>
        /// Each check and uncheck handler refreshes the preview label with the folder the current
        /// boxes would select.
        /// </summary>
        private void N_CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            test_label.Content = roomFilePathGenerate();
        }

        private void E_CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            test_label.Content = roomFilePathGenerate();
        }

        private void S_CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            test_label.Content = roomFilePathGenerate();
        }

        private void W_CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            test_label.Content = roomFilePathGenerate();
        }

        private void N_CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            test_label.Content = roomFilePathGenerate();
        }

        private void E_CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            test_label.Content = roomFilePathGenerate();
        }

        private void S_CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            test_label.Content = roomFilePathGenerate();
        }

        private void W_CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            test_label.Content = roomFilePathGenerate();
        }
    }
}
