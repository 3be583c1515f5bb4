/*
 * Manages bases, tables and the device view of the main window. Each base is an SQLite file in
 * _addressOfBases, named after the base with an .xml extension and holding Full_Table, Options and
 * Options_Hard. Each user table added later gets triggers that copy its inserts and updates into
 * Full_Table and remove matching rows there on delete. Selecting a device fills the description,
 * draws its block with connectors, sets the hard and soft option buttons, and then lists parameter
 * values from a separate Parameters.sqlite3 file. Handlers share the window fields Database,
 * Table, Device and updateListboxes.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Controls.Primitives;
using Microsoft.Data.Sqlite;
using System.IO;
using System.Collections.Generic;
using System;
using Avalonia.Data.Converters;
using System.Data;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using ElmeDor;
using ElmeDor.SQLite;
using ElmeDor.Additional;
using ElmeDor.UserControls;
using ElmeDor.Classes;
using System.Linq;
using DocumentFormat.OpenXml.Bibliography;
using System.Text.Json;
using Avalonia.Media;

namespace ZenvaVan;


public partial class MainWindow : Window
{
	/// <summary>
	/// Runs in one of two modes. Normal browsing applies when search-everywhere is off or the
	/// search box is empty; in search mode the selected index points into _searchEverywhere instead
	/// of the current table.
	/// </summary>
	private void Listbox_Devices_SelectionChanged(object sender, Avalonia.Controls.SelectionChangedEventArgs e)
	{
		try
		{
			// IsChecked is nullable, so an indeterminate check box counts as not false and, when
			// search text is present, takes the search branch.
			if (SearchEverywhereCheckBox.IsChecked == false || TextBox_Find_Device.Text == "")
			{
				// An empty list skips all loading, though the parameter panel is still rebuilt
				// after the try.
				if (Listbox_Devices.Items.Count != 0)
				{
					// Device and its description change only when something is selected; the block
					// below is drawn for getDeviceName(), not for Device.
					if (Listbox_Devices.SelectedValue != null)
					{
						//Get the name of the device
						Device = Listbox_Devices.SelectedValue.ToString();
						// Get description of the device
						Description_Of_Device = GetDescriptionOfDevice(Database, Table, Device);
						//Show descritption of the device
						Textbox_Description.Text = Description_Of_Device;
					}					

					//Get the name of the base
					string BaseName = getBaseName();
					//Get the name of the table
					Table = getTableName();
					//Get the name of the device
					string DeviceName = getDeviceName();
					//If device name is not null
					if (!String.IsNullOrEmpty(DeviceName))
					{
						// Create connection string
						string connectionString = $"Data Source={Path.Combine(_addressOfBases, Database + ".xml")};";
						// Get data about device from the base
						Device dv = SQLiteMethods.GetDeviceInfo(BaseName, "Full_Table", DeviceName, DeviceName, connectionString);
						// Get the connectors of the device
						List<Connector> Inputs = BlockCalculations.GetConnectors(dv.INs, new List<string>());
						List<Connector> Outputs = BlockCalculations.GetConnectors(dv.OUTs, new List<string>());
						// Draw the block of the device and connectors with their names
						CanvasClass.CanvasDraw(dv, Inputs, Outputs, Block_Canvas, new List<string>());
						//Get Options of hard and software redundancy
						string HO = GetHOOfDevice(Database, Table, Device);
						// HO and SO are compared below with exactly "Yes"; any other value, null
						// included, selects the No button.
						string SO = GetSOOfDevice(Database, Table, Device);
						//Load Options
						if (HO == "Yes")
							Rbtn_HO_yes.IsChecked = true;
						else
						{
							Rbtn_HO_no.IsChecked = true;
						}
						if (SO == "Yes")
							Rbtn_SO_yes.IsChecked = true;
						else
						{
							Rbtn_SO_no.IsChecked = true;
						}
					}


				}
			}
			else
			{
				// Held false while this branch changes Listbox_Tables.SelectedItem. Every exit of
				// the branch, including the early returns and the catch, sets it back to true.
				updateListboxes = false;
				//Get device got from search everywhere method
				string Device_Name_from_SE = Listbox_Devices.SelectedValue?.ToString();
				//Get inex of the device
				int index_Device = Listbox_Devices.SelectedIndex;
				// If index of device is != -1
				if (index_Device != -1)
				{
					// Get Device
					Item selectedItem = _searchEverywhere[index_Device];
					//If found name of the device is null
					if (Device_Name_from_SE == null)
					{
						updateListboxes = true;
						return;
					}
					// Set name of the device
					string Device_Name = Device_Name_from_SE;
					// Set name of the manufacturer
					string BaseName = selectedItem.Manufacturer;
					//Set name of the device
					Device = selectedItem.Model;
					//Find table of the device 
					foreach (string item2 in Listbox_Tables.Items)
					{
						//If table was found
						if (item2 == selectedItem.Table)
						{
							//Set table is Listbox_tables
							Listbox_Tables.SelectedItem = item2;
							// Stops at the first equal table name; a table missing from the list
							// leaves the selection as it was.
							break;
						}
					}

					//Create connection string
					string connectionString = $"Data Source={Path.Combine(_addressOfBases, Database + ".xml")};";
					//Get data about device
					Device dv = SQLiteMethods.GetDeviceInfo(BaseName, selectedItem.Table, BaseName, Device_Name, connectionString);
					//Show description of the device
					Textbox_Description.Text = dv.Comment;
					//Get the connectors of device
					List<Connector> Inputs = BlockCalculations.GetConnectors(dv.INs, new List<string>());
					List<Connector> Outputs = BlockCalculations.GetConnectors(dv.OUTs, new List<string>());
					//Draw the block of device
					CanvasClass.CanvasDraw(dv, Inputs, Outputs, Block_Canvas, new List<string>());
					//Get Options of hard and software redundancy
					string HO = GetHOOfDevice(Database, selectedItem.Table, Device);
					// In search mode the option lookups use the result's own table rather than the
					// Table field.
					string SO = GetSOOfDevice(Database, selectedItem.Table, Device);
					//Load Options
					if (HO == "Yes")
						Rbtn_HO_yes.IsChecked = true;
					else
					{
						Rbtn_HO_no.IsChecked = true;
					}
					if (SO == "Yes")
						Rbtn_SO_yes.IsChecked = true;
					else
					{
						Rbtn_SO_no.IsChecked = true;
					}
				}
				else
				{
					updateListboxes = true;
					return;
				}
				updateListboxes = true;
			}
		}
		catch (Exception)
		{
			// A failure anywhere above still restores updateListboxes, and execution then falls
			// through to the parameter reload.
			updateListboxes = true;
		}
		// Reached on every path except the two early returns of search mode.
		ParametersLoad();
    }

	/// <summary>
	/// Clears the canvas, then adds one ParameterValueSmall row for each entry of the Parameters
	/// table. The values come from the rows stored for the manufacturer in the Database field and
	/// the model in Device, with quotes in both doubled before they go into the SQL text. Any
	/// exception is swallowed, which leaves whatever rows were added so far.
	/// </summary>
	private void ParametersLoad()
	{
		try 
		{
            //Clear canvas
            MainCanvas.Children.Clear();
            MainCanvas.Height = 0;
            // Creates the Devices table of Parameters.sqlite3 if it is missing; the Parameters
            // table it references is only read below, not created.
            SoftDatabase.RunQuery($"Data Source={Path.Combine(_addressOfBases, "Parameters.sqlite3")};",
                "CREATE TABLE IF NOT EXISTS Devices ( id INTEGER PRIMARY KEY AUTOINCREMENT, manufacturer STRING, model STRING, value STRING, parameter INTEGER, FOREIGN KEY(parameter) REFERENCES Parameters(id))");
            //Get parameters of device
            List<Parameter> parameters = SoftDatabase.ReturnParameters($"Data Source={Path.Combine(_addressOfBases, "Parameters.sqlite3")};", $"SELECT * FROM Devices WHERE manufacturer='{Database?.Replace("'", "''")}' AND model='{Device?.Replace("'", "''")}'");
            //Get list of parameters from the specific table
            List<string> AddParameters = SoftDatabase.ReturnList($"Data Source={Path.Combine(_addressOfBases, "Parameters.sqlite3")};", "SELECT * FROM Parameters", "parameter");
            //Counter
            int i = 0;
            // Rows follow the order of the Parameters query; FindValue supplies "0" for a
            // parameter the device has no value for.
            foreach (string item in AddParameters)
            {
                //Add hight to canvas
                MainCanvas.Height += 30;

                ParameterValueSmall parameter = new ParameterValueSmall(item, FindValue(item, parameters));
                MainCanvas.Children.Add(parameter);

                Canvas.SetLeft(parameter, 20);
                // Row i sits at y = i * 30, so the fourth parameter is placed at 90.
                Canvas.SetTop(parameter, i * 30);

                i++;
            }
            // The height ends up as 30 per parameter plus 30, raised to at least 642: 25
            // parameters give 780, while 5 give 180, which becomes 642.
            MainCanvas.Height += 30;
            if (MainCanvas.Height < 642)
            {
                MainCanvas.Height = 642;
            }
            MainCanvas.UpdateLayout();
        }
		catch(Exception) { };
    }

	/// <summary>
	/// The same rebuild as the overload above, but keyed by the given device's Manufacturer and
	/// Model instead of the Database and Device fields.
	/// </summary>
	private void ParametersLoad(Device dv)
	{
		try
		{
            //Clear canvas
            MainCanvas.Children.Clear();
            MainCanvas.Height = 0;
            SoftDatabase.RunQuery($"Data Source={Path.Combine(_addressOfBases, "Parameters.sqlite3")};",
                "CREATE TABLE IF NOT EXISTS Devices ( id INTEGER PRIMARY KEY AUTOINCREMENT, manufacturer STRING, model STRING, value STRING, parameter INTEGER, FOREIGN KEY(parameter) REFERENCES Parameters(id))");
            //Get parameters of device
            List<Parameter> parameters = SoftDatabase.ReturnParameters($"Data Source={Path.Combine(_addressOfBases, "Parameters.sqlite3")};", $"SELECT * FROM Devices WHERE manufacturer='{dv.Manufacturer?.Replace("'", "''")}' AND model='{dv.Model?.Replace("'", "''")}'");
            //Get list of parameters from the specific table
            List<string> AddParameters = SoftDatabase.ReturnList($"Data Source={Path.Combine(_addressOfBases, "Parameters.sqlite3")};", "SELECT * FROM Parameters", "parameter");
            //Counter
            int i = 0;
            foreach (string item in AddParameters)
            {
                //Add hight to canvas
                MainCanvas.Height += 30;

                ParameterValueSmall parameter = new ParameterValueSmall(item, FindValue(item, parameters));
                MainCanvas.Children.Add(parameter);

                Canvas.SetLeft(parameter, 20);
                Canvas.SetTop(parameter, i * 30);

                i++;
            }
            MainCanvas.Height += 30;
            if(MainCanvas.Height < 642)
            {
                MainCanvas.Height = 642;
            }
            MainCanvas.UpdateLayout();
        }
		catch(Exception) { };

    }

	/// <summary>
	/// Returns the value of the first row whose ParameterForeign equals the name, or "0" when no
	/// row matches.
	/// </summary>
	private string FindValue(string parameter, List<Parameter> parameters)
	{
		string result = "0";
		Parameter parameter_Find = null;
		//Check if cout of parameters is more than 0
		if (parameters.Count > 0)
		{
			//Find Parameters with specific foreign key(should be only one)
			List<Parameter> matchingParameters = parameters.Where(x => x.ParameterForeign == parameter).ToList();
			//If count ol parameters with the specific foreign key more than 0
			if (matchingParameters.Count > 0)
			{
				//Get the first one
				parameter_Find = matchingParameters.First();
			}
            
        }
        // parameter_Find stays null when the device has no value for this parameter.
        if (parameter_Find != null)
			result = parameter_Find.Value;
		return result;
    }

	/// <summary>
	/// Fetches nine columns of one row as a single scalar joined with '?' and splits it back into
	/// the window fields, so the mapping relies on no value containing '?'. SQLite's || gives NULL
	/// if any column is NULL, and a missing row makes ExecuteScalar return null; both end in an
	/// exception and the message box. Fullname becomes Database + Device + "_1".
	/// </summary>
	private void Get_All_Info_About_Device(string Database, string Table, string Device)
	{
		try
		{
			using (SqliteConnection connection = new SqliteConnection($"Data Source={Path.Combine(_addressOfBases, Database + ".xml")};"))
			{
				connection.Open();
				using (SqliteCommand fmd = connection.CreateCommand())
				{
					// The table name can't be a bound parameter, so it goes into a single-quoted
					// literal with its quotes doubled. Manufacturer and model are bound, and the
					// Database name serves as the manufacturer.
					fmd.CommandText = "SELECT Manuf || '?' || Mod || '?' || Sysname || '?' || INs || '?' || OUTs || '?' || Power || '?' || Options || '?' || Type || '?' || Options_Hard FROM '" + Table?.Replace("'", "''") + "' WHERE Manufacturer = @manufacturer AND Model = @model";
					fmd.Parameters.AddWithValue("@manufacturer", Database ?? "");
					fmd.Parameters.AddWithValue("@model", Device ?? "");
					fmd.CommandType = CommandType.Text;
					string result = fmd.ExecuteScalar().ToString();
					fmd.ExecuteNonQuery();
					string[] sQueryResult = result.Split('?');
					ShortName = sQueryResult[0];
					ShortModel = sQueryResult[1];
					Sysname = sQueryResult[2];
					INs = sQueryResult[3];
					OUTs = sQueryResult[4];
					Power = sQueryResult[5];
					Options = sQueryResult[6];
					Block_Form = sQueryResult[7];
					Hard_Options = sQueryResult[8];
					Fullname = Database + Device + "_1";
				}
				connection.Close();
			}
		}
		catch (Exception ex)
		{
			// Not awaited, so the method returns while the message is still showing.
			MessageBox.Show(ex.Message, "Information", MessageBox.MessageBoxButton.OK);
		}
	}

	/// <summary>
	/// Counts entries equal to the name while ignoring case, so "Base" and "base" count as the same
	/// base.
	/// </summary>
	private int CheckIfBaseExists(string Database, Avalonia.Controls.ListBox LB)
	{
		int countDatabaases = 0;
		for (int i = 0; i < LB.Items.Count; i++)
		{
			if (Database.Equals(LB.Items[i].ToString(), StringComparison.InvariantCultureIgnoreCase))
				countDatabaases++;
		}
		return countDatabaases;
	}

	private async void Button_Bases_Add_Click(object sender, RoutedEventArgs e)
	{
		try
		{
			EnterTheName dialog = new EnterTheName("Enter the database name");
			var result = await dialog.ShowDialog<bool?>(this);
			// A dialog closed without a result gives null, which is treated like cancel.
			if (result != true)
			{
				return;
			}
			else
			{
				string BaseName = dialog.ReturnValue();
				int count_bases = CheckIfBaseExists(BaseName, Listbox_Base);
				if (count_bases > 0)
				{
					await MessageBox.Show("Base " + BaseName + " is already in list of bases", "Information", MessageBox.MessageBoxButton.OK);
					return;
				}
				else count_bases = 0;
				// File.Create makes an empty file, replacing any file of that name, and disposing
				// it at once frees the handle. SQLite then treats the empty file as a new
				// database.
				using (File.Create(Path.Combine(_addressOfBases, BaseName + ".xml"))) { };
				// Create tables
				using (SqliteConnection conn = new SqliteConnection($"Data Source={Path.Combine(_addressOfBases, BaseName + ".xml")};"))
				{
					conn.Open();
					using (SqliteCommand fmd = conn.CreateCommand())
					{
						// Full_Table gathers rows from all user tables through their triggers; the
						// column defaults fill Options, Options_Hard, Type and User when an insert
						// leaves them out.
						fmd.CommandText = "create table IF NOT EXISTS [Full_Table] ([Manufacturer] STRING, [Model] STRING, [Comment] STRING, [Manuf] STRING, [Mod] STRING, [Sysname] STRING, [INs] STRING, [OUTs] STRING, [Width] DOUBLE, [Height] DOUBLE, [Depth] DOUBLE, [Power] DOUBLE, [Options] STRING DEFAULT No,[Options_Hard] STRING DEFAULT No, [Type] STRING DEFAULT Square, [User] STRING Default Yes)";
						fmd.CommandType = CommandType.Text;
						fmd.ExecuteNonQuery();
						fmd.CommandText = "create table IF NOT EXISTS [Options] ([ID] INTEGER PRIMARY KEY AUTOINCREMENT, [Manufacturer] STRING, [Model] STRING, [OptName] STRING, [Comment] STRING, [Counter_Options] STRING)";
						fmd.CommandType = CommandType.Text;
						fmd.ExecuteNonQuery();
						fmd.CommandText = "create table IF NOT EXISTS [Options_Hard] ([ID] INTEGER PRIMARY KEY AUTOINCREMENT, [Manufacturer] STRING, [Model] STRING, [Manuf] STRING DEFAULT No, [Mod] STRING DEFAULT No, [OptName] STRING, [INs] STRING, [OUTs] STRING, [Comment] STRING, [Width] DOUBLE DEFAULT 0,[Heigth] DOUBLE DEFAULT 0,[Depth] DOUBLE DEFAULT 0,[Power] DOUBLE DEFAULT 0,[Counter_Options] STRING Default No)";
						fmd.CommandType = CommandType.Text;
						fmd.ExecuteNonQuery();
					}
					conn.Close();
				}
				// Reached only after all three tables exist. If a step throws, the list isn't
				// updated, though the file may already have been created.
				Listbox_Base.Items.Add(BaseName);
			}
		}
		catch (Exception ex)
		{
			await MessageBox.Show(ex.Message, "Information", MessageBox.MessageBoxButton.OK);
			return;
		}
	}

    /// <summary>
    /// If no base is selected, nothing happens.
    /// </summary>
    private async void Button_Bases_Remove_Click(object sender, RoutedEventArgs e)
    {
        if (Listbox_Base.SelectedItem == null) return;
        string BaseName = Listbox_Base.SelectedItem.ToString();
        // Create warning
        MessageBox.MessageBoxResult result = await MessageBox.Show("Do you really want to delete " + BaseName + " base?", "Information", MessageBox.MessageBoxButton.YesNo);
        if (result == MessageBox.MessageBoxResult.No) return;
        // Pooled SQLite connections can keep the file open, so all pools are cleared before the
        // file is deleted.
        try
        {
            if (result == MessageBox.MessageBoxResult.No)
            {
                return;
            }
            else
            {
                // Close connection and free it
                SqliteConnection.ClearAllPools();
                // Delete database and remove from list
                File.Delete(Path.Combine(_addressOfBases, BaseName + ".xml"));
                Listbox_Base.Items.Remove(BaseName);
                // Removing the last base also clears the table and device lists.
                if (Listbox_Base.Items.Count == 0)
                {
                    Listbox_Tables.ItemsSource = null;
                    Listbox_Devices.ItemsSource = null;
                }
                BaseName = "";
            }
        }
        catch (Exception exception)
        {
            await MessageBox.Show(exception.Message, "Information", MessageBox.MessageBoxButton.OK);
        }
    }

    /// <summary>
    /// SQLite table names are unique regardless of case, and the comparison here also ignores case,
    /// so the count is 0 or 1.
    /// </summary>
    private int CheckIfTableExists(string Database, string Table)
	{
		int count;
		using (SqliteConnection conn = new SqliteConnection($"Data Source={Path.Combine(_addressOfBases, Database + ".xml")};"))
		{
			conn.Open();
			using (SqliteCommand rt = conn.CreateCommand())
			{
				rt.CommandText = "SELECT count(*) FROM sqlite_master WHERE type='table' AND name = @name COLLATE NOCASE";
				rt.Parameters.AddWithValue("@name", Table ?? "");
				rt.CommandType = CommandType.Text;
				count = Convert.ToInt32(rt.ExecuteScalar());
				rt.ExecuteNonQuery();
			}
			conn.Close();
		}
		return count;
	}

	private async void Button_Tables_Add_Click(object sender, RoutedEventArgs e)
	{

		try
		{
			// With no base selected this throws, and the catch shows the message.
			string BaseName = Listbox_Base.SelectedItem.ToString();
			EnterTheName dialog = new EnterTheName("Enter the table name");

			var result = await dialog.ShowDialog<bool?>(this);
			if (result != true)
			{
				return;
			}

			string TableName_S = dialog.ReturnValue();
			// Checked while ignoring case, before anything is created, so a name that differs only
			// in case is refused.
			int count = CheckIfTableExists(Database, TableName_S);

			if (count > 0)
			{
				await MessageBox.Show("Table '" + TableName_S + "' is already in list of tables", "Information", MessageBox.MessageBoxButton.OK);
				return;
			}
			// The new table is then tied to Full_Table by three triggers. A delete removes
			// Full_Table rows with the same Model and User = 'Yes', an insert copies the new row,
			// and an update overwrites every Full_Table row whose Model equals the old one.
			count = 0;
			// Create table
			CreateTable(BaseName, TableName_S, "([ID] INTEGER PRIMARY KEY AUTOINCREMENT,[Manufacturer] STRING, [Model] STRING, [Comment] STRING, [Manuf] STRING, [Mod] STRING, [Sysname] STRING, [INs] STRING, [OUTs] STRING, [Width] DOUBLE, [Height] DOUBLE, [Depth] DOUBLE, [Power] DOUBLE, [Options] STRING DEFAULT No,[Options_Hard] STRING DEFAULT No, [Type] STRING DEFAULT Square, [User] STRING DEFAULT Yes)");
			// Delete trigger
			CreateTrigger(BaseName, "CREATE TRIGGER " + QuoteIdentifier("Delete_From_Full_Because_" + TableName_S.Replace(' ', '_')) + " AFTER DELETE ON " + QuoteIdentifier(TableName_S) + " BEGIN     DELETE FROM Full_Table WHERE OLD.Model = Model AND User = 'Yes';END;");
			// Create trigger
			string Trigger = "CREATE TRIGGER " + QuoteIdentifier("Insert_to_Full_from_" + TableName_S.Replace(' ', '_')) + @"
            AFTER INSERT
            ON " + QuoteIdentifier(TableName_S) + @"
            BEGIN
                            INSERT INTO Full_Table (
                               Manufacturer,
                               Model,
                               Comment,
                               Manuf,
                               Mod,
                               Sysname,
                               INs,
                               OUTs,
                               Width,
                               Height,
                               Depth,
                               Power,
                               Options,
                               Options_Hard,
                               Type,
                               User
                           )
                           VALUES (
                               NEW.Manufacturer,
                               NEW.Model,
                               NEW.Comment,
                               NEW.Manuf,
                               NEW.Mod,
                               NEW.Sysname,
                               NEW.INs,
                               NEW.OUTs,
                               NEW.Width,
                               NEW.Height,
                               NEW.Depth,
                               NEW.Power,
                               NEW.Options,
                               NEW.Options_Hard,
                               NEW.Type,
                               NEW.User
                           );
            END;";
			// Trigger names replace spaces in the table name with underscores and are then quoted;
			// the table Main Units gives Insert_to_Full_from_Main_Units.
			CreateTrigger(BaseName, Trigger);
			//Create second trigger for update
			string Trigger_Update = @"CREATE TRIGGER " + QuoteIdentifier("Update_Full_Because_" + TableName_S.Replace(' ', '_')) + @"
            AFTER UPDATE
            ON " + QuoteIdentifier(TableName_S) + @"
        BEGIN
            UPDATE Full_Table
            SET Manufacturer = NEW.Manufacturer,
            Model = NEW.Model,
            Comment = NEW.Comment,
            Manuf = NEW.Manuf,
            Mod = NEW.Mod,
            Sysname = NEW.Sysname,
            INs = NEW.INs,
            OUTs = NEW.OUTs,
            Width = NEW.Width,
            Height = NEW.Height,
            Depth = NEW.Depth,
            Power = NEW.Power,
            Options = NEW.Options,
            Options_Hard = NEW.Options_Hard,
            Type = NEW.Type,
            User = NEW.User
             WHERE OLD.Model = Model;
        END;";
			// After the third trigger, the table list is refilled from the base so that it shows
			// the new table.
			CreateTrigger(BaseName, Trigger_Update);
			// Add this table to Listbox
			FillDataComboBases(BaseName, Listbox_Tables);
		}
		catch (Exception ex)
		{
			await MessageBox.Show(ex.Message, "Information", MessageBox.MessageBoxButton.OK);
			return;
		}
	}
	/// <summary>
	/// Opens the base named by the Database field, escapes ']' in the table name by doubling it
	/// inside brackets, and appends Command verbatim as the column list. Because of IF NOT EXISTS,
	/// repeating this for an existing table does nothing.
	/// </summary>
	private void CreateTable(string BaseName, string TableName, string Command)
	{
		using (SqliteConnection conn = new SqliteConnection($"Data Source={Path.Combine(_addressOfBases, Database + ".xml")};"))
		{
			conn.Open();
			using (SqliteCommand fmd = conn.CreateCommand())
			{
				fmd.CommandText = "create table IF NOT EXISTS [" + TableName?.Replace("]", "]]") + "]" + Command;
				fmd.CommandType = CommandType.Text;
				fmd.ExecuteNonQuery();
			}
			conn.Close();
		}
	}
	/// <summary>
	/// Doubles any embedded double quotes and wraps the name in double quotes, so My"T becomes
	/// "My""T".
	/// </summary>
	private static string QuoteIdentifier(string name)
	{
		return "\"" + (name ?? "").Replace("\"", "\"\"") + "\"";
	}
	/// <summary>
	/// Executes Command as given against the base named by the Database field.
	/// </summary>
	private void CreateTrigger(string BaseName, string Command)
	{
		using (SqliteConnection conn = new SqliteConnection($"Data Source={Path.Combine(_addressOfBases, Database + ".xml")};"))
		{
			conn.Open();
			using (SqliteCommand fmd = conn.CreateCommand())
			{
				fmd.CommandText = Command;
				fmd.CommandType = CommandType.Text;
				fmd.ExecuteNonQuery();
			}
			conn.Close();
		}
	}

	/// <summary>
	/// If no base or no table is selected, nothing happens.
	/// </summary>
	private async void Button_Tables_Remove_Click(object sender, RoutedEventArgs e)
	{
		if (Listbox_Base.SelectedItem == null) return;
		string BaseName = Listbox_Base.SelectedItem.ToString();
		if (Listbox_Tables.SelectedValue != null)
		{
			string TableName = Listbox_Tables.SelectedValue.ToString();
			MessageBox.MessageBoxResult result = await MessageBox.Show("Do  you really want to delete '" + TableName + "' table?", "Information", MessageBox.MessageBoxButton.YesNo);
			// Only an explicit No cancels; after the drop, the table list is refilled from the
			// base.
			if (result == MessageBox.MessageBoxResult.No) return;
			DropTable(BaseName, TableName);
			// Fill databases
			FillDataComboBases(BaseName, Listbox_Tables);
		}
	}
}
