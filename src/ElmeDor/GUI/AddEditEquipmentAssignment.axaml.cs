/*
 * Dialog that collects a family, description and quantity and writes them to the
 * EquipmentAssignments table of a SQLite database. The path-taking constructors load the family
 * suggestions from the families already in the table; the edit constructor also prefills the
 * fields and remembers their original values. On submit, those remembered values decide between
 * inserting a new row and updating the matching rows. The database path must be set by a
 * constructor before GetFamilies or the submit handler runs, since both build their connection
 * string from it.
 */
using Avalonia.Controls;
using Avalonia.Threading;
using Avalonia.Interactivity;
using Microsoft.Data.Sqlite;
using System;
using System.Collections.Generic;

namespace ElmeDor.GUI;

/// <summary>
/// A dialog window used to add or edit an equipment assignment in the database.
/// </summary>
public partial class AddEditEquipmentAssignment : Window
{
    /// <summary>
    /// Set only by the constructors that take a path; with the parameterless constructor it stays
    /// empty.
    /// </summary>
    private string databasePath = string.Empty;
    private string originalManufacturer = null;
    private string originalModel = null;
    /// <summary>
    /// The original values stay null in add mode, and a null originalDescription is what makes
    /// submit insert instead of update.
    /// </summary>
    private string originalDescription = null;
    private string originalFamily = null;
    private string originalQuantity = null;

    /// <summary>
    /// Initializes a new instance for adding a new equipment assignment.
    /// </summary>
    public AddEditEquipmentAssignment()
    {
        InitializeComponent();

        // Unlike the other constructors, this one sets no database path, theme variant or family
        // list; it only darkens the three input backgrounds to black.
        if (ApplicationSettingsManager.Current.ApplicationTheme == "Dark")
        {
            FamilyComboBox.Background = Avalonia.Media.Brush.Parse("#000000");
            DescriptionTextBox.Background = Avalonia.Media.Brush.Parse("#000000");
            QuantityTextBox.Background = Avalonia.Media.Brush.Parse("#000000");         
        }
    }

    /// <summary>
    /// Initializes a new instance for adding a new equipment assignment with a known database path.
    /// </summary>
    /// <param name="path">The database path to work with.</param>
    public AddEditEquipmentAssignment(string path)
    {
        InitializeComponent();

        RequestedThemeVariant = ApplicationSettingsManager.GetCurrentTheme();

        databasePath = path;

        // GetFamilies reads databasePath, so this call must come after the path is assigned.
        List<string> familiesList = GetFamilies();

        FamilyComboBox.ItemsSource = familiesList;    

        // A prefix length of 0 lets the suggestion list show every family before anything is
        // typed.
        FamilyComboBox.MinimumPrefixLength = 0;
        FamilyComboBox.MaxDropDownHeight = 600;

        // Opening is posted to the UI thread so it runs after the focus change has been processed.
        FamilyComboBox.GotFocus += (_, __) => { Dispatcher.UIThread.Post(() => FamilyComboBox.IsDropDownOpen = true); };

        if (ApplicationSettingsManager.Current.ApplicationTheme == "Dark")
        {
            FamilyComboBox.Background = Avalonia.Media.Brush.Parse("#000000");
            DescriptionTextBox.Background = Avalonia.Media.Brush.Parse("#000000");
            QuantityTextBox.Background = Avalonia.Media.Brush.Parse("#000000");
        }
    }

    /// <summary>
    /// Initializes a new instance for editing an existing equipment assignment.
    /// </summary>
    /// <param name="path">The database path to work with.</param>
    /// <param name="assignment">The Assignment object containing the assignment's current data.</param>
    public AddEditEquipmentAssignment(string path, EquipmentAssignments.Assignment assignment)
    {
        InitializeComponent();

        RequestedThemeVariant = ApplicationSettingsManager.GetCurrentTheme();

        databasePath = path;

        DescriptionTextBox.Text = assignment.Description;      
        QuantityTextBox.Text = assignment.Quantity;

        List<string> familiesList = GetFamilies();

        FamilyComboBox.ItemsSource = familiesList;
        FamilyComboBox.SelectedItem = assignment.Family;
        // Captured before the user can edit, so submit can find the rows as they were when the
        // dialog opened.
        originalDescription = assignment.Description;
        originalFamily = assignment.Family;
        originalQuantity = assignment.Quantity;

        FamilyComboBox.MinimumPrefixLength = 0;
        FamilyComboBox.MaxDropDownHeight = 600;

        FamilyComboBox.GotFocus += (_, __) => { Dispatcher.UIThread.Post(() => FamilyComboBox.IsDropDownOpen = true); };

        if (ApplicationSettingsManager.Current.ApplicationTheme == "Dark")
        {
            FamilyComboBox.Background = Avalonia.Media.Brush.Parse("#000000");
            DescriptionTextBox.Background = Avalonia.Media.Brush.Parse("#000000");
            QuantityTextBox.Background = Avalonia.Media.Brush.Parse("#000000");
        }
    }

    /// <summary>
    /// Retrieves the list of families from the EquipmentAssignments table.
    /// </summary>
    /// <returns>A list of family names.</returns>
    private List<string> GetFamilies()
    {
        List<string> families = new List<string>();
        string connectionString = "Data Source=" + databasePath + ";";

        using (var connection = new SqliteConnection(connectionString))
        {
            connection.Open();

            // DISTINCT with ORDER BY gives each family once, sorted ascending.
            string selectFamilyQuery = "SELECT DISTINCT Family FROM EquipmentAssignments ORDER BY Family ASC;";

            // Any database error here is not caught and reaches the constructor's caller.
            using (var command = new SqliteCommand(selectFamilyQuery, connection))
            {
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // Rows with a NULL family are skipped, so the list holds only strings.
                        if (!reader.IsDBNull(0))
                            families.Add(reader.GetString(0));
                    }
                }
            }
        }

        return families;
    }

    /// <summary>
    /// Inserts or updates the equipment assignment in the database based on user input.
    /// </summary>
    private async void SubmitBTN_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            string description = DescriptionTextBox.Text?.Trim() ?? string.Empty;
            // Reads Text rather than SelectedItem, so a family typed that is not in the list is
            // accepted; an empty family is not rejected.
            string family = FamilyComboBox.Text?.Trim() ?? string.Empty;
            string quantity = QuantityTextBox.Text?.Trim() ?? string.Empty;
            string dbPath = "Data Source=" + databasePath + ";";

            // Only description and quantity are required; quantity is kept as trimmed text with no
            // numeric check.
            if (string.IsNullOrEmpty(description) || string.IsNullOrEmpty(quantity))
            {
                await MessageBox.Show("Description and Quantity are required.", "Information", MessageBox.MessageBoxButton.OK);
                return;
            }

            using (var connection = new SqliteConnection(dbPath))
            {
                connection.Open();

                // Counts the rows that still match the original family, description and quantity.
                // The result is a row count, not an id. When adding, the originals are null and
                // bind as DBNull, and `= NULL` is never true in SQL, so the count is 0.
                string findQuery = @"
SELECT COUNT(*) FROM EquipmentAssignments
WHERE Family = @Family AND Description = @Description AND Quantity = @Quantity;";

                int? existingId = null;

                using (var findCmd = new SqliteCommand(findQuery, connection))
                {
                    findCmd.Parameters.AddWithValue("@Family", (object?)originalFamily ?? DBNull.Value);
                    findCmd.Parameters.AddWithValue("@Description", (object?)originalDescription ?? DBNull.Value);
                    findCmd.Parameters.AddWithValue("@Quantity", (object?)originalQuantity ?? DBNull.Value);

                    object? result = findCmd.ExecuteScalar();

                    // COUNT(*) always yields one row, so result holds the number of matching rows.
                    if (result != null && result != DBNull.Value)
                        existingId = Convert.ToInt32(result);
                }

                bool update = true;

                // Example: adding leaves originalDescription null, so update is false and the else
                // branch inserts whatever the count is.
                if (originalDescription == null)
                {
                    update = false;
                }

                // Example: editing a row with originals Pumps, Main pump, 2 that matches one row
                // gives a count of 1, so the user is asked to confirm. If no row matches any more,
                // the count is 0 and a new row is inserted instead.
                if (existingId.HasValue && existingId.Value > 0 && update)
                {
                    var result = MessageBox.Show("This entry already exists. Do you want to update it?", "Update Confirmation", MessageBox.MessageBoxButton.YesNo);

                    // Answering No writes nothing, yet the code still falls through to
                    // Close(true).
                    if (await result == MessageBox.MessageBoxResult.Yes)
                    {
                        // Rewrites every row that shares the original family, description and
                        // quantity, not just one.
                        string updateQuery = @"
UPDATE EquipmentAssignments 
SET Description = @Description, Family = @Family, Quantity = @Quantity
WHERE Family = @OldFamily AND Description = @OldDescription AND Quantity = @OldQuantity;";

                        using (var updateCmd = new SqliteCommand(updateQuery, connection))
                        {
                            updateCmd.Parameters.AddWithValue("@Description", description);
                            updateCmd.Parameters.AddWithValue("@Family", family);
                            updateCmd.Parameters.AddWithValue("@Quantity", quantity);
                            // The old values are bound from the remembered originals, not from the
                            // current input, so the WHERE clause targets the rows as they were.
                            updateCmd.Parameters.AddWithValue("@OldFamily", (object?)originalFamily ?? DBNull.Value);
                            updateCmd.Parameters.AddWithValue("@OldDescription", (object?)originalDescription ?? DBNull.Value);
                            updateCmd.Parameters.AddWithValue("@OldQuantity", (object?)originalQuantity ?? DBNull.Value);
                            updateCmd.ExecuteNonQuery();
                        }
                    }
                }
                else
                {
                    // A plain insert with no duplicate check, so the same family, description and
                    // quantity can be stored more than once.
                    string insertQuery = @"
INSERT INTO EquipmentAssignments (Description, Family, Quantity) 
VALUES (@Description, @Family, @Quantity);";

                    using (var insertCmd = new SqliteCommand(insertQuery, connection))
                    {
                        insertCmd.Parameters.AddWithValue("@Description", description);
                        insertCmd.Parameters.AddWithValue("@Family", family);
                        insertCmd.Parameters.AddWithValue("@Quantity", quantity);
                        insertCmd.ExecuteNonQuery();
                    }
                }
            }

            // The true result is handed to whoever awaited the dialog, after an insert, an update
            // or a declined update.
            Close(true);
        }
        catch (Exception ex)
        {
            // Any failure, including a database error, is shown as a message and the dialog stays
            // open with the user's input.
            await MessageBox.Show(ex.Message, "Information", MessageBox.MessageBoxButton.OK);
        }
    }
}
