/*
 * Imports XML database files chosen by the user into the bases folder and then rebuilds the main
 * window's base list. CreateAsync runs InitAsync, which shows a multi-select file dialog, keeps
 * the selections not already in the folder and starts a BackgroundWorker. The worker copies each
 * file, reports the running count to a progress window, and finally refreshes the list on the UI
 * thread.
 */
using ZenvaVan;
using ElmeDor.GUI;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Threading;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace ElmeDor
{
	class Merge
	{
		private string _pathToExternal = string.Empty;
		private string _fileName = string.Empty;
		private readonly string _basesPath;
		private readonly string _addressOfBases;
		private readonly MainWindow _mw;
		ProgressBarWindow pbw = null;
		private List<string> _toCopy = new List<string>();


		private Merge(MainWindow mw, string addressOfBases)
		{
			_basesPath = addressOfBases;
			this._addressOfBases = addressOfBases;
			_mw = mw;

		}

		/// <summary>
		/// Returns null when the dialog is cancelled. Otherwise the task completes as soon as
		/// copying has started, not when it ends.
		/// </summary>
		public static async Task<Merge?> CreateAsync(MainWindow mw, string addressOfBases)
		{
			var merge = new Merge(mw, addressOfBases);
			bool ok = await merge.InitAsync();
			return ok ? merge : null;
		}

		private async Task<bool> InitAsync()
		{
			var selectedFiles = new List<string>();

			using (var openFileDialog = new OpenFileDialog())
			{
				openFileDialog.Filter = "AVCAD Databases (*.xml)|*xml";
				if (await openFileDialog.ShowDialog(_mw, allowMultiple: true))
				{
					_pathToExternal = openFileDialog.SelectedPath;
					_fileName = Path.GetFileNameWithoutExtension(_pathToExternal);
					selectedFiles = openFileDialog.SelectedPaths.ToList();
				}
				else
				{
					return false;
				}
			}
			var files = Directory.GetFiles(_addressOfBases, "*.xml").ToList();

			// Except compares whole path strings and yields distinct items. A file selected twice
			// is copied once, and only paths identical to an entry returned for the bases folder
			// are left out.
			_toCopy = selectedFiles.Except(files).ToList();

			ShowProgress();

			return true;
		}

		void ShowProgress()
		{
			try
			{
				BackgroundWorker worker = new BackgroundWorker();
				worker.WorkerReportsProgress = true;
				worker.DoWork += new DoWorkEventHandler(ProcessLogsAsynch);
				worker.ProgressChanged += new ProgressChangedEventHandler(Worker_ProgressChanged);
				// A copy that fails ends the work; its error is shown here, on the UI thread.
				worker.RunWorkerCompleted += (_, e) =>
				{
					if (e.Error != null)
					{
						pbw?.Close();
						MessageBox.Show(e.Error.Message, "ERROR", MessageBox.MessageBoxButton.OK);
					}
				};
				worker.RunWorkerAsync();
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, "ERROR", MessageBox.MessageBoxButton.OK);
			}
		}
		void Worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
		{
			pbw?.UpdateProgress(e.ProgressPercentage);
		}


		private void ProcessLogsAsynch(object sender, DoWorkEventArgs e)
		{
			// Invoke blocks the worker until the progress window exists, so pbw is set before the
			// first progress report arrives.
			Dispatcher.UIThread.Invoke(() =>
			{
				pbw = new ProgressBarWindow(this._toCopy.Count);
				pbw.Show();
			});

			// Progress is the count of files copied so far, not a percentage. With three files the
			// reports are 1, 2 and 3, matching the total the window was built with.
			int fileCount = 0;
			foreach (var f in _toCopy)
			{
				string fileName = Path.GetFileNameWithoutExtension(f);
				// The target name is rebuilt as name plus ".xml", so "a.XML" is stored as "a.xml";
				// a failed copy ends the loop, skips the list refresh and is reported when the
				// work completes.
				File.Copy(f, Path.Combine(_addressOfBases, fileName + ".xml"), true);
				(sender as BackgroundWorker)?.ReportProgress(fileCount + 1);
				fileCount++;
			}

			Dispatcher.UIThread.Invoke(() =>
			{
				string[] dirs = System.IO.Directory.GetFiles(this._addressOfBases, "*.xml");
				// The list is rebuilt from the folder itself, so it shows every XML base there,
				// old and new, by name without extension. Selecting index 0 then picks the first
				// one.
				_mw.Listbox_Base.Items.Clear();
				_mw.Block_Canvas.Children.Clear();
				foreach (var dir in dirs)
				{
					_mw.Listbox_Base.Items.Add(Path.GetFileNameWithoutExtension(dir));
				}

				_mw.Listbox_Base.SelectedIndex = 0;
				MessageBox.Show("Databases were imported", "Information", MessageBox.MessageBoxButton.OK);
			});
		}
	}
}
