/*
 * Sets up the WPF application: it picks a UI language, loads the matching localization resource
 * dictionary, builds the main window with its view model, and logs unhandled dispatcher
 * exceptions. Language state is shared through langDictId, the index of the localization
 * dictionary in Resources.MergedDictionaries. InitializeLanguageResource must run before anything
 * reads that index or a localized string. SwitchLanguage is handed to the view model as a
 * delegate; it swaps the dictionary in place and raises LanguageChangedEvent so that windows can
 * refresh.
 */
using System;
using System.Linq;
using System.Windows;
using Microscopic_Traffic_Simulator.ViewModels;
using Microscopic_Traffic_Simulator.Views.MainWindowView;
using Microscopic_Traffic_Simulator.Views;
using System.Globalization;
using Environment = System.Environment;
using System.Windows.Markup;
using System.IO;
using Microscopic_Traffic_Simulator.Properties;
using System.Threading;

namespace Microscopic_Traffic_Simulator
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Replaces WPF's default Language for every FrameworkElement with the current culture, so
        /// bindings format numbers and dates for that culture.
        /// </summary>
        static App()
        {
            //language init
            FrameworkElement.LanguageProperty.OverrideMetadata(
                        typeof(FrameworkElement),
                        new FrameworkPropertyMetadata(
                             XmlLanguage.GetLanguage(System.Globalization.CultureInfo.CurrentCulture.IetfLanguageTag)));
        }

        /// <summary>
        /// Stays -1 until SetLanguageResourceDictionary finds or adds the localization dictionary;
        /// indexing MergedDictionaries before then throws.
        /// </summary>
        private int langDictId = -1;

        //Internal event handler will be updated in each window
        internal event EventHandler LanguageChangedEvent;

        private string localizationDirectory;

        public App()
        {
            this.Dispatcher.UnhandledException += Dispatcher_UnhandledException;
            // Dictionaries are expected at
            // Localization\<culture>\LocalizationDictionary.<culture>.xaml beside the executable.
            this.localizationDirectory = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) + "\\Localization";
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            // Must come before FindStringResource and the langDictId lookup below, which both need
            // the localization dictionary loaded.
            InitializeLanguageResource();
            //Create window and view model
            MainWindow win = new MainWindow();
            MainViewModel vm = new MainViewModel(new GUIInteractions(this), new Microscopic_Traffic_Simulator.Views.Settings(), 
                delegate(string s) { SwitchLanguage(s); });
            // Substring(4) strips the "Loc-" prefix from the dictionary name, leaving the culture
            // code, e.g. "Loc-en-US" gives "en-US".
            vm.Initialize(this.FindStringResource("new"), Resources.MergedDictionaries[langDictId]["ResourceDictionaryName"].ToString().Substring(4));
            win.DataContext = vm;
            win.Show();
        }

        internal string FindStringResource(string key)
        {
            return this.FindResource(key).ToString().Trim();
        }

        private void InitializeLanguageResource()
        {
            // An empty saved setting means no language was chosen yet, so the OS UI culture name
            // is used instead.
            string shortCode = Microscopic_Traffic_Simulator.Properties.Settings.Default.UICulture == string.Empty ? System.Globalization.CultureInfo.CurrentUICulture.Name : Microscopic_Traffic_Simulator.Properties.Settings.Default.UICulture;
            this.SetLanguageResourceDictionary(this.GetLocXAMLFilePath(shortCode));
        }

        private string GetLocXAMLFilePath(string inFiveCharLang)
        {
            string file = "LocalizationDictionary."+ inFiveCharLang +".xaml";
            return Path.Combine(this.localizationDirectory, inFiveCharLang, file);
        }

        /// <summary>
        /// Switches the current language resource dictionary for the assigned CurrentCulture and throws an event that forces all windows to reset their UI with the new UICulture for the assigned CurrentCulture
        /// </summary>
        /// <param name="inFiveCharLang">Culture name of the new language</param>
        private void SwitchLanguage(string inFiveCharLang)
        {
            // Choosing the language already loaded does nothing, so settings are not saved and the
            // dictionary is not reloaded.
            if (this.Resources.MergedDictionaries[this.langDictId]["ResourceDictionaryName"].ToString().Substring(4).Equals(inFiveCharLang))
            {
                return;
            }
            CultureInfo culture = new CultureInfo(inFiveCharLang);
            Thread.CurrentThread.CurrentUICulture = culture;
            // The choice is saved so that InitializeLanguageResource picks it up on the next
            // start.
            Microscopic_Traffic_Simulator.Properties.Settings.Default.UICulture = inFiveCharLang;
            Microscopic_Traffic_Simulator.Properties.Settings.Default.Save();
            this.SetLanguageResourceDictionary(this.GetLocXAMLFilePath(inFiveCharLang));
            
            //updating all windows that use dynamic resources
            if(this.LanguageChangedEvent != null)
                this.LanguageChangedEvent(this, new EventArgs());
        }

        private void SetLanguageResourceDictionary(string inFile)
        {
            if (!File.Exists(inFile)) //fallback for missing localization file
            {
                // A missing Czech file falls back to Slovak rather than English.
                if (inFile.Contains("cs-CZ"))
                {
                    inFile = inFile.Replace("cs-CZ", "sk-SK");
                }
                else
                {
                    // The path ends in "xx-XX.xaml", so the five characters ten from the end are
                    // the culture code. Replace changes every match, including the folder name:
                    // ...\de-DE\LocalizationDictionary.de-DE.xaml becomes
                    // ...\en-US\LocalizationDictionary.en-US.xaml.
                    inFile = inFile.Replace(inFile.Substring(inFile.Length - 10, 5), "en-US");
                }
                
            }

            ResourceDictionary langRd = new ResourceDictionary();
            langRd.Source = new Uri(inFile);

            this.langDictId = -1;
            int dictCount = 0;
            // The localization dictionary is recognised by a ResourceDictionaryName starting with
            // "Loc-"; only the first match counts.
            foreach (ResourceDictionary rd in this.Resources.MergedDictionaries)
            {
                if (rd.Contains("ResourceDictionaryName") && rd["ResourceDictionaryName"].ToString().StartsWith("Loc-"))
                {
                    langDictId = dictCount;
                    break;
                }
                dictCount++;
            }

            if (this.langDictId == -1)
            {
                this.Resources.MergedDictionaries.Add(langRd);
                this.langDictId = this.Resources.MergedDictionaries.Count - 1; //remember position of localization dictionary
            }
            else
            {
                // Replacing at the same index keeps langDictId valid, and DynamicResource
                // references pick up the new strings.
                this.Resources.MergedDictionaries[this.langDictId] = langRd;
            }
        }

        private void Dispatcher_UnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            MessageBox.Show(e.Exception.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            string appPath = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
            // The log is appended to err.log in the executable's folder, so entries from earlier
            // runs are kept.
            appPath += @"\err.log";
            using (System.IO.StreamWriter sw = new System.IO.StreamWriter(appPath, true))
            {
                sw.WriteLine(System.DateTime.Now);

                Exception ex = e.Exception;
                int i = 0;
                // Walks the InnerException chain: the first entry is labelled "Exception", later
                // ones "Inner Exception 1", "Inner Exception 2", and so on.
                while (ex != null)
                {
                    sw.Write(i == 0 ? "Exception " : "\r\nInner Exception "+i+ ": ");
                    sw.WriteLine(ex.Message);
                    sw.WriteLine("Call stack:");
                    sw.WriteLine(ex.StackTrace);
                    ex = ex.InnerException;
                    i++;
                }
                sw.WriteLine("----------------------------");
            }
            // Marking it handled keeps the application running after the message box instead of
            // terminating.
            e.Handled = true;
        }
    }
}
