/*
 * Shows a window that checks and changes this program's licence state with TurboActivate. The
 * constructor creates the TurboActivate handle, subscribes to trial changes and decides the
 * starting value of the isGenuine flag. Every handler reads and updates that flag, and ShowTrial
 * sets the button label to match it. With the flag false, the button and menu handlers clear any
 * old key, then save the key typed in the text box and activate it. With the flag true, they
 * deactivate. A saved key must pass CheckAndSavePKey before Activate is called.
 */
using System;
using Avalonia.Controls;
using Avalonia.Interactivity;
using System.Diagnostics;
using wyDay.TurboActivate;
using ElmeDor;

namespace CSharp_WPF
{
    public partial class LicenseMainWindow : Window
    {
        

        /// <summary>
        /// Shared licence handle. It is assigned once, in the constructor, and used by every
        /// handler below.
        /// </summary>
        readonly TurboActivate ta;
        /// <summary>
        /// True when the licence counts as active. It selects the deactivate path in both click
        /// handlers.
        /// </summary>
        bool isGenuine;

        readonly TA_Flags trialFlags = TA_Flags.TA_SYSTEM | TA_Flags.TA_VERIFIED_TRIAL;

        delegate void IsActivatedDelegate();

        /// <summary>
        /// Both zeros are passed straight to IsGenuine as its re-check interval and its grace
        /// period.
        /// </summary>
        const uint DaysBetweenChecks = 0; // Days between re-checks
        const uint GracePeriodLength = 0; // Days of grace period

        public LicenseMainWindow()
        {
            InitializeComponent();
            RequestedThemeVariant = ApplicationSettingsManager.GetCurrentTheme();

            // Start TurboActivate
            try
            {
                ta = new TurboActivate("<TURBOACTIVATE_VERSION_GUID>", null);

                ta.TrialChange += TurboActivate_TrialChange;

                // An InternetError result also counts as genuine, so an activated machine that
                // cannot reach the server still starts as activated.
                isGenuine = ta.IsGenuine(DaysBetweenChecks, GracePeriodLength, true, false) is
                            IsGenuineResult.Genuine or
                            IsGenuineResult.GenuineFeaturesChanged or
                            IsGenuineResult.InternetError;
            }
            catch (TurboActivateException e)
            {
                MessageBox.Show(String.Format("Failed to check if activated: {0}", e.Message), "Information",
                    MessageBox.MessageBoxButton.OK);

                // Ends the process with code 1, so the window is never shown when the startup
                // check throws.
                Environment.Exit(1);

                return;
            }


            // The argument is inverted: a non-genuine state passes true, which labels the button
            // "Activate".
            ShowTrial(!isGenuine);
        }


        private void mnuActDeact_Click(object sender, RoutedEventArgs e)
        {
            if (isGenuine)
            {
                try
                {
                    ta.Deactivate();
                }
                catch (TurboActivateException ex)
                {
                    MessageBox.Show(String.Format("Failed to deactivate: {0}", ex.Message), "Information",
                        MessageBox.MessageBoxButton.OK);

                    return;
                }

                isGenuine = false;
                ShowTrial(true);
            }
            else
            {
                // try deactivating in case they've updated their #PKEY
                try
                {
                    ta.Deactivate();
                }
                catch (TurboActivateException) { } // we don't need to handle this here

                // Cleared even when the deactivation above threw, because any old key has been
                // dropped or was never there.
                isGenuine = false;

                // With an empty text box nothing is saved or activated, and the flag stays false.
                if (!String.IsNullOrEmpty(SerialKeyTextBox.Text))
                {
                    ta.CheckAndSavePKey(SerialKeyTextBox.Text, TA_Flags.TA_SYSTEM);
 
                    ta.Activate(null);

                }
            }
        }

        /// <summary>
        /// Unsubscribes itself, so it runs at most once for each process it was attached to.
        /// </summary>
        void p_Exited(object sender, EventArgs e)
        {
            ((Process)(sender)).Exited -= p_Exited;
        }

        /// <summary>
        /// Only a true result from IsActivated changes state. A false result leaves everything as
        /// it was, and a failure only shows a message.
        /// </summary>
        void CheckIfActivated()
        {
            bool activated = false;

            try
            {
                activated = ta.IsActivated();
            }
            catch (TurboActivateException e)
            {
                MessageBox.Show(String.Format("Failed to check if activated: {0}", e.Message), "Information",
                    MessageBox.MessageBoxButton.OK);

                return;
            }

            if (activated)
            {
                isGenuine = true;
                ReEnableAppFeatures();
                ShowTrial(false);
            }
        }

        void ShowTrial(bool show)
        {
            ActivateBTN.Content = show ? "Activate" : "Deactivate";
        }

        void DisableAppFeatures(bool timeFraudFlag)
        {
            
        }

        void ReEnableAppFeatures()
        {
            
        }

        void TurboActivate_TrialChange(object sender, StatusArgs e)
        {
            // Passes true only for the fraud-expired status. Every other trial status passes
            // false.
            DisableAppFeatures(e.Status == TA_TrialStatus.TA_CB_EXPIRED_FRAUD);
        }



        async void ActivateBTN_Click(object sender, RoutedEventArgs e)
        {
            if (isGenuine)
            {
                try
                {
                    ta.Deactivate();
                    // Runs only after Deactivate succeeds, so the key box reappears for a new key.
                    SerialKeyTextBox.IsVisible = true;
                }
                catch (TurboActivateException ex)
                {
                    await MessageBox.Show(String.Format("Failed to deactivate: {0}", ex.Message), "Information",
                        MessageBox.MessageBoxButton.OK);

                    return;
                }

                isGenuine = false;
                ShowTrial(true);
            }
            else
            {
                // try deactivating in case they've updated their #PKEY
                try
                {
                    ta.Deactivate();
                }
                catch (TurboActivateException) { } // we don't need to handle this here

                isGenuine = false;

                // Any exception from saving or activating is shown as a message. The handler skips
                // the success lines, so the flag stays false and the button keeps "Activate".
                try
                {
                    if (!String.IsNullOrEmpty(SerialKeyTextBox.Text))
                    {
                        ta.CheckAndSavePKey(SerialKeyTextBox.Text, TA_Flags.TA_SYSTEM);

                        ta.Activate(null);
                        // Reached only when CheckAndSavePKey and Activate both return without
                        // throwing.
                        isGenuine = true;
                        ShowTrial(false);
                        await MessageBox.Show("Activated", "Information",
                            MessageBox.MessageBoxButton.OK);
                    }
                }
                catch (Exception ex)
                {
                    await MessageBox.Show(ex.Message, "Information",
                        MessageBox.MessageBoxButton.OK);
                }
            }
        }

        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {

        }
    }
}
