/*
 * Adds an assignment row to the Assignments table of a SQLite file or edits an existing one,
 * depending on which constructor opened the window. Both working constructors fill the family
 * combo box with distinct family names read from that table, and the edit constructor also
 * prefills the text boxes and keeps the loaded values. On submit, those kept values count the
 * matching rows and decide between a confirmed update and a plain insert. The window then closes
 * with true, and any exception is shown in a message box instead.
 */
using System;
using System.Collections.Generic;
using Avalonia.Controls;
using Avalonia.Threading;
using Avalonia.Interactivity;
using Microsoft.Data.Sqlite;
using static ElmeDor.MessageBox;

namespace ElmeDor.GUI;

public partial class AddEditDeviceAssignment : Window
{
    /// <summary>
    /// Turned into a "Data Source=...;" connection string for each query; it stays empty when the
    /// parameterless constructor is used.
    /// </summary>
    private string databasePath = string.Empty;
    /// <summary>
    /// The three original fields are set only by the edit constructor and stay null for a new
    /// entry. Submit treats any null among them as insert mode and otherwise uses them to find the
    /// row to update.
    /// </summary>
    string? originalManufacturer = null;
    string? originalModel = null;
    string? originalDescription = null;
    /// <summary>
    /// Builds only the controls, with no database path, theme or family list.
    /// </summary>
    public AddEditDeviceAssignment()
    {
        InitializeComponent();
    }
    
    
    /// <summary>
    /// Add mode: the text boxes start empty and the original fields stay null.
    /// </summary>
    public AddEditDeviceAssignment(string path)
    {
        InitializeComponent();
        RequestedThemeVariant = ApplicationSettingsManager.GetCurrentTheme();
        databasePath = path;
        // This opens the database inside the constructor, so a bad path throws before the window
        // is shown.
        var families = GetFamilies();
        FamilyComboBox.ItemsSource = families;
        FamilyComboBox.MinimumPrefixLength = 0; // Show all items
        FamilyComboBox.MaxDropDownHeight = 600;
        // The open is queued on the UI thread, so the drop-down opens after the focus event has
        // finished rather than during it.
        FamilyComboBox.GotFocus += (_, __) =>
        {
            Dispatcher.UIThread.Post(() => FamilyComboBox.IsDropDownOpen = true);
        };
    }
    
    /// <summary>
    /// Edit mode: the assignment's values prefill the form and are kept as the key of the row to
    /// change.
    /// </summary>
    public AddEditDeviceAssignment(string path, DeviceAssignments.Assignment assignment)
    {
        InitializeComponent();
        RequestedThemeVariant = ApplicationSettingsManager.GetCurrentTheme();
        databasePath = path;
        ManufacturerTextBox.Text = assignment.Manufacturer;
        ModelTextBox.Text = assignment.Model;
        DescriptionTextBox.Text = assignment.Description;
        var families = GetFamilies();
        FamilyComboBox.ItemsSource = families;
        FamilyComboBox.SelectedItem = assignment.Family;
            
        originalManufacturer =  assignment.Manufacturer;
        originalModel = assignment.Model;
        originalDescription = assignment.Description;
            
        FamilyComboBox.MinimumPrefixLength = 0;
        FamilyComboBox.MaxDropDownHeight = 600;
        FamilyComboBox.GotFocus += (_, __) =>
        {
            Dispatcher.UIThread.Post(() => FamilyComboBox.IsDropDownOpen = true);
        };
    }
    
    /// <summary>
    /// Returns the distinct families in ascending order and skips NULLs, so an empty table gives an
    /// empty list.
    /// </summary>
    private List<string> GetFamilies()
    {
        var families = new List<string>();
        string dbPath = $"Data Source={databasePath};";
        using (var connection = new SqliteConnection(dbPath))
        {
            connection.Open();

            string query = "SELECT DISTINCT Family FROM Assignments ORDER BY Family ASC;";
            using (var command = new SqliteCommand(query, connection))
            {
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        if (!reader.IsDBNull(0))
                            families.Add(reader.GetString(0));
                    }
                }
            }
        }
        return families;
    }
    /// <summary>
    /// An async void handler wraps its whole body in try/catch, so database errors become a message
    /// box instead of escaping.
    /// </summary>
    private async void SubmitBTN_Click(object? sender, RoutedEventArgs e)
    {
        try
        {
            var manufacturer = ManufacturerTextBox.Text?.Trim() ?? "";
            var model = ModelTextBox.Text?.Trim() ?? "";
            var description = DescriptionTextBox.Text?.Trim() ?? "";
            // Uses the combo box's Text rather than its selection, so a typed family that is not
            // in the list is accepted.
            var family = FamilyComboBox.Text?.Trim() ?? "";
            var dbPath = $"Data Source={databasePath};";
            // Only these two fields are required. A value of "   " trims to "" and is rejected,
            // while description and family may be empty.
            if (string.IsNullOrEmpty(manufacturer) || string.IsNullOrEmpty(model))
            {
                MessageBox.Show("Manufacturer and Model are required.","Information", MessageBox.MessageBoxButton.OK);
                return;
            }

            using var connection = new SqliteConnection(dbPath);
            connection.Open();

            // Check if a record with the original Manufacturer, Model and Description exists
            var findQuery = @"
SELECT COUNT(*) FROM Assignments
WHERE Manufacturer = @Manufacturer AND Model = @Model AND Description = @Description;";
            // Despite its name, this holds the COUNT(*) result. In add mode DBNull is bound, and
            // an SQL "= NULL" comparison matches nothing, so the count is 0.
            int? existingId = null;

            using (var findCmd = new SqliteCommand(findQuery, connection))
            {
                findCmd.Parameters.AddWithValue("@Manufacturer", originalManufacturer ?? (object)DBNull.Value);
                findCmd.Parameters.AddWithValue("@Model", originalModel ?? (object)DBNull.Value);
                findCmd.Parameters.AddWithValue("@Description", originalDescription ?? (object)DBNull.Value);
                var result = findCmd.ExecuteScalar();
                if (result != null && result != DBNull.Value)
                    existingId = Convert.ToInt32(result);
            }
            bool update = true;
            if (originalManufacturer == null || originalModel == null ||  originalDescription == null)
            {
                update = false;
            }
            // In edit mode, a count of 1 asks before updating, while a count of 0 inserts instead.
            // Answering No writes nothing.
            if (existingId != null && existingId > 0 && update)
            {
                // Record exists, update it with user consent
               var result = await MessageBox.Show("This entry already exists. Do you want to update it?", "Update Confirmation", MessageBox.MessageBoxButton.YesNo);
               if (result == MessageBox.MessageBoxResult.Yes)
               {
                   var updateQuery = @"
UPDATE Assignments 
SET Manufacturer = @Manufacturer, Model = @Model, Description = @Description, Family = @Family
WHERE Manufacturer = @OldManufacturer and Model = @OldModel and Description = @OldDescription;";

                   using var updateCmd = new SqliteCommand(updateQuery, connection);
                   updateCmd.Parameters.AddWithValue("@Manufacturer", manufacturer);
                   updateCmd.Parameters.AddWithValue("@Model", model);
                   updateCmd.Parameters.AddWithValue("@Description", description);
                   updateCmd.Parameters.AddWithValue("@Family", family);
                   // The WHERE clause matches every row with these three old values, so each
                   // duplicate is rewritten the same way.
                   updateCmd.Parameters.AddWithValue("@OldManufacturer", originalManufacturer);
                   updateCmd.Parameters.AddWithValue("@OldModel", originalModel);
                   updateCmd.Parameters.AddWithValue("@OldDescription", originalDescription);
                   updateCmd.ExecuteNonQuery();
               }
            }
            else
            {
                // Record does not exist, insert new
                var insertQuery = @"
INSERT INTO Assignments (Manufacturer, Model, Description, Family) 
VALUES (@Manufacturer, @Model, @Description, @Family);";

                using var insertCmd = new SqliteCommand(insertQuery, connection);
                insertCmd.Parameters.AddWithValue("@Manufacturer", manufacturer);
                insertCmd.Parameters.AddWithValue("@Model", model);
                insertCmd.Parameters.AddWithValue("@Description", description);
                insertCmd.Parameters.AddWithValue("@Family", family);
                insertCmd.ExecuteNonQuery();
            }

            // This is reached after an insert, an update or a declined update, and all three close
            // with true.
            this.Close(true);
        }
        catch (Exception ex)
        {
            // The window stays open, so the user can correct the input and submit again.
            MessageBox.Show(ex.Message, "Information", MessageBox.MessageBoxButton.OK);
        }
    }

}
