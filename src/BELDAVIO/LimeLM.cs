using System;
using System.Collections.Generic;
using System.IO;
using wyDay.TurboActivate;

namespace BELDAVIO
{
    /// <summary>
    /// Decides whether the software may run, using a TurboActivate instance built from the product
    /// id and the TurboActivate.dat file in the application's base directory.
    /// </summary>
    public class LimeLM
    {
        private readonly TurboActivate ta;
        private bool isGenuine; //whether the validation passes (or a grace period set by you passes).
        private const uint DaysBetweenChecks = 0; //0 = never. The number of days has to pass before subsequent genuine checks will ping our server.
        private const uint GracePeriodLength = 0; //0 = infinite. After it elapses without BUY_NOW Flag being shown, your app has to be activated or exited.

        /// <summary>
        /// Value indicating the system and user/admin instance of the app make enough fresh
        /// calls to InstallTrial() or UseTrial() to prevent a rollover timing attack.
        /// </summary>
        readonly TA_Flags trialFlags = TA_Flags.TA_SYSTEM | TA_Flags.TA_VERIFIED_TRIAL;

        public LimeLM()
        {
            string productId = "YOUR_PRODUCT_ID";

            string temppath = AppContext.BaseDirectory; //Current path. From it we take into account licenses with the Provider *!!!

            Console.WriteLine(System.IO.Path.Combine(temppath , "TurboActivate.dat"));

            // File.ReadAllBytes throws if TurboActivate.dat is missing, so construction fails
            // before the TurboActivate instance is created; the bytes are only used for the length
            // printed below.
            byte[] bytes = System.IO.File.ReadAllBytes(System.IO.Path.Combine(temppath , "TurboActivate.dat"));
            string filePath = System.IO.Path.Combine(temppath, "TurboActivate.dat");
            Console.WriteLine(bytes.Length);

            ta = new TurboActivate(productId, filePath);
        }

        /// <summary>
        /// Returns true when show is false (no trial call is made) or when the trial has at least
        /// one day left; message is empty whenever the result is true.
        /// </summary>
        private bool ShowTrial(bool show, out string message)
        {
            if (show)
            {
                uint daysRemaining = 0;

                // Users don't have to start the trial unless InstallTrial() returns an expired error. However, it doesn't
                // hurt anything to have UseTrial() called each time they open your software just in case the installation
                // version of your software has changed such that the server hasn't received an InstallTrial() call yet.
                // You should never call InstallTrial() on startup every time (or every trial day) because a determined user
                // could MITM it, return an older time to the software, start a trial, let it expire, rollback the time, and repeat.
                try
                {
                    ta.UseTrial(trialFlags, null);
                    // If UseTrial throws TrialExpiredException, daysRemaining stays 0 and the
                    // check below returns false.
                    daysRemaining = ta.TrialDaysRemaining(trialFlags);
                }
                catch (TrialExpiredException)
                {
                    // Trial just expired.
                }
                catch (TurboActivateException te)
                {
                    message = "Failed to start the trial: " + te.Message;
                    return false;
                }

                // If the remaining days are 0 (also false) then the trial has expired.
                if (daysRemaining == 0)
                {
                    message = "Your trial expires in " + daysRemaining + " days.";
                    return false;
                }
            }

            // Success!
            message = "";
            return true;
        }



        /// <summary>
        /// Usable when the genuine check passes, reports changed features, reports an internet
        /// error, or the product is activated; otherwise the trial decides. The messages list is
        /// always returned empty.
        /// </summary>
        public bool SoftwareCanBeUsed(out List<string> messages)
        {
            Console.WriteLine("SoftwareCanBeUsed");

            messages = new List<string>();

                try
                {
                    // See if the hidden file exists, and if so check if activated and continuously in this app's grace period.
                    IsGenuineResult result = ta.IsGenuine(GracePeriodLength, DaysBetweenChecks, true, false);
                    // Because of short-circuit evaluation, IsActivated() runs only when the result
                    // is none of the three accepted values.
                    if (result == IsGenuineResult.Genuine || result == IsGenuineResult.GenuineFeaturesChanged || result == IsGenuineResult.InternetError || ta.IsActivated())
                    {
                        // You do not show a trial in this case even if there is one.
                        return true;
                    }
                }
                catch (TurboActivateException te)
                {
                    // A TurboActivateException from IsGenuine or IsActivated is only logged, and
                    // control falls through to the checks below.
                    Console.WriteLine(te.Message);
                    // something else bad happened.
                }

            // Not activated (or only partially so) and the trial expired. Let's give the user a nag.
            if (ta.IsActivated())
            {
                Console.WriteLine("You are not activated. Please, use license manager to activate or contact us. support@product-support.example");
                return false;
            }
            else
            {
                string message = string.Empty;
                // The trial is only started when the product is not activated.
                bool trialState = ShowTrial(true, out message);

                if (trialState)
                {
                    return true;
                }
                Console.WriteLine("You are not activated. Please, use license manager to activate or contact us. support@product-support.example");
                return false;
            }            
        }

    }
}
