/*
 * Starts the WPF converter application, keeps a single instance running, and turns command-line
 * arguments, XML slide files and custom link arguments into conversion commands for the main
 * window's queue. Main parses the options, the App constructor builds the service provider and
 * fixes the culture, and Application_Startup either runs initApp in the first instance or forwards
 * the arguments to that instance and exits. initApp dispatches on the second argument: XML files
 * go through readSlidesXML, '/connect' links through CreateCommandFromServerLink, and other paths
 * or options through CreateCommandsFromArgument. Each command gets default settings copied by
 * loadParameters and a destination computed by ResolveOutput before it is queued. The localizer,
 * AppOptions and PassedEnvVariables are static state shared by all of these steps.
 */
using SlideConverterManagedInterface;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;
using _calvoNor.Localization.Xliff;
using ErrorLog;
using ConverterService;
using Converter.DefaultParameters;
using Converter.XliffEnums;
using Microsoft.Win32;
using System.Xml;
using Microsoft.Win32.SafeHandles;
using ClCHand.wrapper;
using System.Windows.Input;
using _calvoNor;
using System.IO;
using System.Xml.XPath;
using System.Collections;
using System.Web;
using CommandLine;
using Meziantou.Framework;
using System.Xml.Linq;
using System.Reflection;
using System.Runtime;

namespace Converter
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application, IDisposable
    {
        /// <summary>
        /// True when the process name, lowercased and trimmed, is one of three design-time host
        /// names. The static constructor uses it to create the localizer early, and the assembly
        /// resolver uses it to skip reading the executable's .config file.
        /// </summary>
        private static bool _runningInWpfDesigner = new string[] { "xdesproc", "devenv", "wpfsurface" }.Contains(Process.GetCurrentProcess().ProcessName.ToLower().Trim());

        /// <summary>
        /// Backing field for the application culture; it stays null until the instance constructor
        /// assigns a culture.
        /// </summary>
        private static CultureInfo _appCultureOverride;

        /// <summary>
        /// This override allows to manually set the current culture for the complete code base.
        /// </summary>
        public static CultureInfo AppCultureOverride
        {
            get { return _appCultureOverride; }
            set
            {
                // The event fires only when a different object is assigned. CultureInfo has no ==
                // overload, so this is a reference comparison and a new instance of the same
                // culture still counts as a change.
                if (_appCultureOverride != value)
                {
                    _appCultureOverride = value;
                    // The sender is null because the property is static; subscribers receive only
                    // the property name.
                    AppCultureOverridePropertyChanged?.Invoke(null, new System.ComponentModel.PropertyChangedEventArgs(nameof(AppCultureOverride)));
                }
            }
        }

        /// <summary>
        /// This event allows to subscribe to notifications about changes of the member AppCultureOverride 
        /// </summary>
        public static event System.ComponentModel.PropertyChangedEventHandler AppCultureOverridePropertyChanged;

        /// <summary>
        /// Name of the environment variable that can carry a server password. The same string is
        /// the key in PassedEnvVariables, so both password lookups in CreateCommandsFromArgument
        /// use it.
        /// </summary>
        public static string TDH_SERVER_PASSWORD { get; } = "TDH_SERVER_PASSWORD";

        /// <summary>
        /// The fixed Guid names the single-instance channel. Every process of this executable uses
        /// the same value, which is how a second launch finds the first one and hands over its
        /// arguments through NotifyFirstInstance.
        /// </summary>
        private readonly Meziantou.Framework.SingleInstance _singleInstance =
            new Meziantou.Framework.SingleInstance(new System.Guid("C8914076-84F3-4799-A651-BF03E35B1424"));
        /// <summary>
        /// Built in the constructor and disposed in Dispose; it supplies the localizer and the one
        /// MainWindow instance.
        /// </summary>
        private readonly ServiceProvider _serviceProvider;
        
        private static IStringLocalizer<Converter.XliffEnums.RESOURCES> _resourceLocalizer;
        /// <summary>
        /// Throws InvalidProgramException until the localizer has been set, either by
        /// Application_Startup in the first instance or by the static constructor in a designer
        /// host. Every status text and display label in this class goes through it, so none of them
        /// may run before that point.
        /// </summary>
        public static IStringLocalizer<Converter.XliffEnums.RESOURCES> ResourceLocalizer
        {
            get => _resourceLocalizer ?? throw new InvalidProgramException("The resourceLocalizer has not been initialized!");
        }

        public static bool ms_bSaved = false;
        /// <summary>
        /// Makes initApp load the main window's persisted queue only once, even when later launches
        /// forward their arguments.
        /// </summary>
        private static bool QueueLoaded { get; set; } = false;

        /// <summary>
        /// Set by RegisterServerLink and UnregisterServerLink and reset to false by initApp
        /// whenever at least one argument follows the executable path. Application_Startup shuts
        /// the first instance down when it is true after initApp has run.
        /// </summary>
        public static bool PerformedRegOrUnregServerAction { get; private set; } = false;

        public static string userVersion = null;
        public static string buildVersion = null;
        public static string copyright = null;

        /// <summary>
        /// Runs before any instance code, so the assembly resolver is registered before the
        /// constructor builds services or touches types from assemblies found through the probing
        /// folders.
        /// </summary>
        static App()
        {
            AddRegFreeComManagedWrapperPathResolver();
            // In a designer host the localizer is created here from a separate provider, so that
            // ResourceLocalizer does not throw when designer-hosted code asks for a label; the
            // null check keeps an instance that already exists.
            if (_runningInWpfDesigner)
            {
                var services = new ServiceCollection();
                ConfigureServices(services);
                ServiceProvider sp = services.BuildServiceProvider();
                if (_resourceLocalizer == null)
                {
                    _resourceLocalizer = sp.GetRequiredService<IStringLocalizer<Converter.XliffEnums.RESOURCES>>();
                }
            }
        }
        public App()
        {
            var services = new ServiceCollection();
            ConfigureServices(services);
            _serviceProvider = services.BuildServiceProvider();

            try
            {
                AppCultureOverride = new CultureInfo(getDefaultLanguage());
            }
            catch
            {
                AppCultureOverride = new CultureInfo("en-US");
            }

            // The culture is applied to the current thread for both formatting and resource
            // lookup.
            Thread.CurrentThread.CurrentCulture = AppCultureOverride;
            Thread.CurrentThread.CurrentUICulture = AppCultureOverride;
            // Defaults for threads created later; without them those threads would start with the
            // operating system's culture instead of the application's.
            CultureInfo.DefaultThreadCurrentCulture = AppCultureOverride;
            CultureInfo.DefaultThreadCurrentUICulture = AppCultureOverride;
            userVersion = getUserVersion();
            buildVersion = getBuildVersion();
            copyright = getCopyright();
        }

        /// <summary>
        /// Registers XLIFF-based string localization reading from MultilingualResources, the same
        /// folder GetSupportedCulturesNativeNames scans, and maps each of the two resource enums to
        /// its XLIFF resource.
        /// </summary>
        private static void ConfigureServices(IServiceCollection services)
        {
            services.AddXliffStringLocalization(false, options =>
            {
                options.UseSourceIfNeedsReviewTranslation = true;
                options.XliffResourcesRelPath = "MultilingualResources";

                options.AddMapping(typeof(Converter.XliffEnums.RESOURCES),
                    "CONVERTERGUI/PROPERTIES/RESOURCES.RESX", "Converter", true, true);
                options.AddMapping(typeof(SlideConverterManaged.XliffEnums.SHAREDRESOURCES),
                    "SLIDECONVERTERSHAREDLANGUAGEFILES/SHAREDRESOURCES.RESX", "SlideConverterShared", false, false);
            });

            // MainWindow is registered as a singleton, so every GetRequiredService<MainWindow>
            // call returns the same window.
            services.AddSingleton<MainWindow>();
        }

        //https: //learn.microsoft.com/en-us/windows/win32/sbscs/assembly-searching-and-binding
        private static void AddRegFreeComManagedWrapperPathResolver()
        {
            // The executable's own path is used, so probing folders are resolved relative to the
            // executable's directory and not to the current working directory.
            var exeFilePath = Process.GetCurrentProcess().MainModule.FileName;
            List<string> privatePathList;
            if (!_runningInWpfDesigner)
            {
                // Reads privatePath of the probing element from '<exe>.config'. The XPath tests
                // element names, so it matches the usual unprefixed assemblyBinding element inside
                // its namespace. Example: privatePath 'lib;plugins' yields two folders. A missing
                // element or attribute makes the chain yield null and no folder is probed.
                XDocument xmlContent = XDocument.Load(exeFilePath + ".config");
                privatePathList = xmlContent?
                    .XPathSelectElement($"/configuration/windows/*[name()='assemblyBinding']/*[name()='probing']")?
                    .Attribute("privatePath")?.Value?
                    .Split(';')?.ToList();
            }
            else 
            {
                privatePathList = new List<string>();
            }
            string module_dir = Path.GetDirectoryName(exeFilePath);

            var paths = new List<string>();
            // Each entry becomes an absolute path: with the executable in 'C:\App' and entry
            // 'lib', the probe folder is 'C:\App\lib'.
            privatePathList?.ForEach(x => paths.Add(Path.GetFullPath(Path.Combine(module_dir, x))));

            AppDomain.CurrentDomain.AssemblyResolve += (object sender, ResolveEventArgs args) =>
            {
                Assembly assembly = null;
                try
                {
                    var assemblyName = new AssemblyName(args.Name).Name;
                    foreach (var path in paths)
                    {
                        var dllFilePath = Path.Combine(path, assemblyName + ".dll");
                        if (File.Exists(dllFilePath))
                        {
                            try
                            {
                                assembly = Assembly.LoadFile(dllFilePath);
                                break;
                            }
                            catch (Exception) { }
                        }
                    }
                }
                catch (Exception) { }

                return assembly;
            };

            // Call Current.Dispatcher.Invoke first to ensure that the current application instance is initialized.
            Action emptyAction = () => { };
            // Runs an empty delegate at Background priority; when no Application exists yet,
            // Current is null and the null-conditional calls skip the invoke.
            System.Windows.Application.Current?.Dispatcher?.Invoke(System.Windows.Threading.DispatcherPriority.Background, emptyAction);
        }

        /// <summary>
        /// Resolution order: the user setting ApplicationLanguage if it names a culture whose two
        /// XLIFF files are present, else defaultLanguage from appSettings of the file named by
        /// configFile, else en-US. The name is not validated here; the constructor's catch handles
        /// an invalid one. Example: ApplicationLanguage 'fr-FR' without a 'Converter.fr-FR.xlf'
        /// falls through to the config file.
        /// </summary>
        public static string getDefaultLanguage()
        {
            var supportedCulturesNativeNames = App.GetSupportedCulturesNativeNames();
            string nativeName;
            if (supportedCulturesNativeNames != null &&
                supportedCulturesNativeNames.TryGetValue(Converter.Properties.Settings.Default.ApplicationLanguage, out nativeName))
            {
                return Converter.Properties.Settings.Default.ApplicationLanguage;
            }

            // The path joins the application base directory with the configFile setting, and
            // OpenMappedExeConfiguration reads that file's appSettings instead of the executable's
            // default configuration.
            AppSettingsSection appSection = (AppSettingsSection)ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap()
            {
                ExeConfigFilename = System.IO.Path.Combine(AppDomain.CurrentDomain.SetupInformation.ApplicationBase, Converter.Properties.Settings.Default.configFile)
            },
            ConfigurationUserLevel.None).GetSection("appSettings");

            if (appSection != null)
            {
                if (appSection.Settings["defaultLanguage"] != null)
                {
                    return appSection.Settings["defaultLanguage"].Value.ToString();
                }
                else
                {
                    return "en-US";
                }
            }
            else
            {
                return "en-US";
            }
        }

        /// <summary>
        /// Same lookup pattern as getDefaultLanguage, but against the fixed file Converter.config
        /// in the application base directory and the key oem. A missing section, a missing key and
        /// any exception all return the same fixed fallback string.
        /// </summary>
        public static string getOEM()
        {
            try
            {
                AppSettingsSection appSection = (AppSettingsSection)ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap()
                {
                    ExeConfigFilename = System.IO.Path.Combine(AppDomain.CurrentDomain.SetupInformation.ApplicationBase, "Converter.config")
                }, ConfigurationUserLevel.None).GetSection("appSettings");

                if (appSection != null)
                {
                    if (appSection.Settings["oem"] != null)
                    {
                        return appSection.Settings["oem"].Value.ToString();
                    }
                    else
                    {
                        return "EXAMPLEOEM";
                    }
                }
                else
                {
                    return "EXAMPLEOEM";
                }
            }
            catch
            {
                return "EXAMPLEOEM";
            }
        }

        /// <summary>
        /// Returns userVersion from the file named by configFile, or null when the section or key
        /// is missing. Unlike getOEM there is no catch, so an exception while opening the file
        /// reaches the caller, which is the App constructor.
        /// </summary>
        public static string getUserVersion()
        {
            AppSettingsSection appSection = (AppSettingsSection)ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap()
            {
                ExeConfigFilename = System.IO.Path.Combine(AppDomain.CurrentDomain.SetupInformation.ApplicationBase, Converter.Properties.Settings.Default.configFile)
            }, ConfigurationUserLevel.None).GetSection("appSettings");

            if (appSection != null)
            {
                if (appSection.Settings["userVersion"] != null)
                {
                    return appSection.Settings["userVersion"].Value.ToString();
                }
                else
                {
                    return null;
                }
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Same lookup as getUserVersion for the key buildVersion, with null for a missing section
        /// or key.
        /// </summary>
        public static string getBuildVersion()
        {
            AppSettingsSection appSection = (AppSettingsSection)ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap()
            {
                ExeConfigFilename = System.IO.Path.Combine(AppDomain.CurrentDomain.SetupInformation.ApplicationBase, Converter.Properties.Settings.Default.configFile)
            }, ConfigurationUserLevel.None).GetSection("appSettings");

            if (appSection != null)
            {
                if (appSection.Settings["buildVersion"] != null)
                {
                    return appSection.Settings["buildVersion"].Value.ToString();
                }
                else
                {
                    return null;
                }
            }
            else
            {
                return null;
            }
        }

        public static string getCopyright()
        {
            AppSettingsSection appSection = (AppSettingsSection)ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap()
            {
                ExeConfigFilename = System.IO.Path.Combine(AppDomain.CurrentDomain.SetupInformation.ApplicationBase, Converter.Properties.Settings.Default.configFile)
            }, ConfigurationUserLevel.None).GetSection("appSettings");

            if (appSection != null)
            {
                if (appSection.Settings["copyright"] != null)
                {
                    return appSection.Settings["copyright"].Value.ToString();
                }
                else
                {
                    return null;
                }
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Builds the selectable UI languages from MultilingualResources. A culture qualifies only
        /// when 'Converter.&lt;culture&gt;.xlf' exists together with
        /// 'SlideConverterShared.&lt;culture&gt;.xlf'. Keys are culture names and values native
        /// names, e.g. 'de-DE' maps to 'Deutsch (Deutschland)'. Returns null if the folder is
        /// missing or holds no .xlf file, and an empty dictionary if no culture qualifies.
        /// </summary>
        public static Dictionary<string, string> GetSupportedCulturesNativeNames()
        {
            var assemblyLocationDir = System.IO.Path.Combine(AppDomain.CurrentDomain.SetupInformation.ApplicationBase,
                    "MultilingualResources");

            if (!Directory.Exists(assemblyLocationDir))
            {
                return null;
            }

            DirectoryInfo thisDirectory = new DirectoryInfo(assemblyLocationDir);
            FileInfo[] Files = thisDirectory.GetFiles("*.xlf");

            if (!(Files.Length > 0))
            {
                return null;
            }

            var localizedLanguageNamesDict = new Dictionary<string, string>();
            foreach (var fileInfo in Files)
            {
                // Only names with exactly two dot-separated parts count: 'Converter.de-DE.xlf'
                // gives ['Converter', 'de-DE'], while 'SlideConverterShared.de-DE.xlf' fails the
                // case-sensitive prefix test and 'Converter.x.y.xlf' has three parts.
                var splitted = System.IO.Path.GetFileNameWithoutExtension(fileInfo.FullName).Split('.');
                if (splitted.Length == 2 && splitted[0] == nameof(Converter))
                {
                    try
                    {
                        // An unknown culture name makes the CultureInfo constructor throw; the
                        // catch skips that file.
                        var cultureInfo = new CultureInfo(splitted[1]);
                        var sharedLocalizationFilePath = System.IO.Path.Combine(assemblyLocationDir,
                            $"SlideConverterShared.{splitted[1]}.xlf");
                        if(File.Exists(sharedLocalizationFilePath)) 
                            localizedLanguageNamesDict.Add(splitted[1], cultureInfo.NativeName);
                    }
                    catch(Exception ex) { }
                }
            }

            return localizedLanguageNamesDict;
        }

        /// <summary>
        /// Maps a status to its localized label. The thread's UI culture is set to the override
        /// before the lookup, so the label uses the application language on whichever thread calls
        /// this. Statuses without their own case get the Queued label.
        /// </summary>
        public static string returnStatusText(ConvertStatus status)
        {
            Thread.CurrentThread.CurrentUICulture = App.AppCultureOverride;
            switch (status)
            {
                case ConvertStatus.Queued:
                    {
                        return ResourceLocalizer.GetString(Converter.XliffEnums.RESOURCES.labelConvertStatusQueued);
                    }
                case ConvertStatus.InProgress:
                    {
                        return ResourceLocalizer.GetString(Converter.XliffEnums.RESOURCES.labelConvertStatusInProgress);
                    }
                case ConvertStatus.Error:
                    {
                        return ResourceLocalizer.GetString(Converter.XliffEnums.RESOURCES.labelConvertStatusError);
                    }
                case ConvertStatus.Stopping:
                    {
                        return ResourceLocalizer.GetString(Converter.XliffEnums.RESOURCES.labelConvertStatusStopping);
                    }
                case ConvertStatus.Stopped:
                    {
                        return ResourceLocalizer.GetString(Converter.XliffEnums.RESOURCES.labelConvertStatusStopped);
                    }
                case ConvertStatus.MissingInput:
                    {
                        return ResourceLocalizer.GetString(Converter.XliffEnums.RESOURCES.labelConvertStatusMissingInput);
                    }
                case ConvertStatus.Finished:
                    {
                        return ResourceLocalizer.GetString(Converter.XliffEnums.RESOURCES.labelConvertStatusFinished);
                    }
                case ConvertStatus.DownloadError:
                    {
                        return ResourceLocalizer.GetString(Converter.XliffEnums.RESOURCES.labelConvertStatusDownloadError);
                    }
                case ConvertStatus.UploadError:
                    {
                        return ResourceLocalizer.GetString(Converter.XliffEnums.RESOURCES.labelConvertStatusUploadError);
                    }
                case ConvertStatus.ConnectionError:
                    {
                        return ResourceLocalizer.GetString(Converter.XliffEnums.RESOURCES.labelConvertStatusConnectionError);
                    }
                case ConvertStatus.Warning:
                    {
                        return ResourceLocalizer.GetString(Converter.XliffEnums.RESOURCES.labelConvertStatusWarning);
                    }
                case ConvertStatus.Searching:
                    {
                        return ResourceLocalizer.GetString(Converter.XliffEnums.RESOURCES.labelConvertStatusSearching);
                    }
                case ConvertStatus.NotConnected:
                    {
                        return ResourceLocalizer.GetString(Converter.XliffEnums.RESOURCES.labelConvertStatusNotConnected);
                    }
                default:
                    {
                        return ResourceLocalizer.GetString(Converter.XliffEnums.RESOURCES.labelConvertStatusQueued);
                    }
            }
        }

        #region Exception Handling
        /// <summary>
        /// The unhandled-exception logger is attached before base.OnStartup raises the Startup
        /// event, so exceptions escaping startup handlers are logged as well.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);
            base.OnStartup(e);
        }

        /// <summary>
        /// Only logs the exception; AppDomain.UnhandledException cannot prevent the process from
        /// terminating.
        /// </summary>
        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            ErrorLog.ErrorLogSingleton.Instance.AddExceptionToLogFile(
            ErrorLog.CallerInfo.GetCurrent(),
            (Exception)e.ExceptionObject);
        }
        #endregion

        /// <summary>
        /// Command-line options bound by the CommandLine parser. All are optional;
        /// CreateCommandsFromArgument reads the server-related ones when more than one argument
        /// follows the executable path.
        /// </summary>
        public class Options
        {
            [Option('s', "silent", Required = false, HelpText = "Silent run.")]
            public bool Silent { get; set; }

            [Option('a', "server-address", Required = false, HelpText = "Server address.")]
            public string ServerAddress { get; set; }

            /// <summary>
            /// Kept as text; CreateCommandsFromArgument decides which values mean a secure
            /// connection.
            /// </summary>
            [Option('c', "secure-connection", Required = false, HelpText = "True if secure.")]
            public string SecureConnection { get; set; }

            [Option('u', "user-name", Required = false, HelpText = "User name.")]
            public string UserName { get; set; }

            [Option('i', "slide-id", Required = false, HelpText = "Slide ID.")]
            public string SlideID { get; set; }

            /// <summary>
            /// Also filled when a second instance forwards the value of the password environment
            /// variable as '--password'.
            /// </summary>
            [Option('p', "password", Required = false, HelpText = "Password.")]
            public string Password { get; set; }
        }

        /// <summary>
        /// Parses argsarray with the library's default parser and returns the bound options;
        /// SingleInstance_NewInstance treats a null Value as a failed parse and drops that launch.
        /// </summary>
        public static Options GetOptions(string[] argsarray)
        {
            return Parser.Default.ParseArguments<Options>(argsarray).Value;
        }

        /// <summary>
        /// Options of the launch being processed now; replaced for each forwarded launch, so
        /// initApp and CreateCommandsFromArgument read the most recent arguments.
        /// </summary>
        public static Options AppOptions { get; set; }

        /// <summary>
        /// Null for the process's own arguments. SingleInstance_NewInstance sets it to the password
        /// forwarded from a second instance, and CreateCommandsFromArgument then prefers it over
        /// this process's environment variable.
        /// </summary>
        public static Dictionary<string, string> PassedEnvVariables { get; set; }

        /// <summary>
        /// Custom entry point: options are parsed before the App exists so that Application_Startup
        /// can read AppOptions.Silent. The full command line, including the executable path at
        /// index 0, goes to the parser.
        /// </summary>
        [STAThread]
        public static void Main()
        {
            AppOptions = GetOptions(Environment.GetCommandLineArgs());
            PassedEnvVariables = null;

            // Constructing App runs the static constructor first (resolver registration) and then
            // the instance constructor (services, culture, versions); InitializeComponent loads
            // the markup before Run starts the dispatcher loop.
            App app = new App();
            app.InitializeComponent();
            app.Run();
        }

        /// <summary>
        /// StartApplication returns true only in the process that owns the single-instance channel.
        /// That process initializes the localizer before any label is needed, creates the window,
        /// processes its own arguments and checks the settings version; every later process
        /// forwards its arguments and exits.
        /// </summary>
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            if (this._singleInstance.StartApplication())
            {
                // Later launches arrive through this event; its handler re-runs initApp with their
                // arguments.
                _singleInstance.NewInstance += SingleInstance_NewInstance;

                if (_resourceLocalizer == null)
                {
                    _resourceLocalizer = _serviceProvider.GetRequiredService<IStringLocalizer<Converter.XliffEnums.RESOURCES>>();
                }

                // Resolving the singleton creates the window; WPF makes the first Window created
                // the application's MainWindow, which initApp reads through
                // Application.Current.MainWindow.
                var mainWindow = _serviceProvider.GetRequiredService<MainWindow>();
                mainWindow.CancelRecursiveSearch();

                // The process's own arguments: index 0 is the executable path, so argument 1 is
                // the first real parameter.
                initApp(Environment.GetCommandLineArgs());

                // After /regserver or /unregserver nothing else happens and the window is never
                // shown.
                if (PerformedRegOrUnregServerAction)
                {
                    this.Shutdown();
                }
                else
                {
                    // Settings stored by a newer version trigger a warning but are kept; older
                    // ones are stamped with the current version. Example: program 3.2 with stored
                    // 3.1 stores 3.2, while program 3.1 with stored 3.2 shows the message. The
                    // settings are saved in both cases.
                    double version = VersionInformation.ProductVersionDouble;
                    if (version < Converter.Properties.Settings.Default.SettingsVersion)
                    {
                        MessageBox.Show(ResourceLocalizer.GetString(Converter.XliffEnums.RESOURCES.labelErrorSettingsFileVersion));
                    }
                    else if (version > Converter.Properties.Settings.Default.SettingsVersion)
                    {
                        Converter.Properties.Settings.Default.SettingsVersion = version;
                    }
                    Converter.Properties.Settings.Default.Save();

                    // With --silent the window stays hidden; the commands initApp added are
                    // already in the queue.
                    if (!AppOptions.Silent)
                    {
                        mainWindow.Show();
                    }
                    else
                    {
                        mainWindow.Hide();
                    }
                }
            }
            else
            {
                List<string> lShellInput = new List<string>(Environment.GetCommandLineArgs());

                // The password travels as an extra '--password' pair because the first instance
                // cannot read this process's environment; SingleInstance_NewInstance parses it
                // back into Options.Password.
                string strPasswd = Environment.GetEnvironmentVariable(TDH_SERVER_PASSWORD);
                if (strPasswd != null)
                {
                    lShellInput.Add("--password");
                    lShellInput.Add(strPasswd);
                }

                // The forwarded array keeps index 0 as the executable path, so the first instance
                // can index it like its own command line; this process then shuts down without
                // creating its window.
                _singleInstance.NotifyFirstInstance(lShellInput.ToArray());
                this.Shutdown();
            }
        }

        private void Application_Exit(object sender, ExitEventArgs e)
        {
        }

        /// <summary>
        /// Runs in the first instance for each later launch. The forwarded arguments replace
        /// AppOptions; if they do not parse, the launch is dropped before any state besides
        /// AppOptions changes.
        /// </summary>
        private void SingleInstance_NewInstance(object sender, Meziantou.Framework.SingleInstanceEventArgs e)
        {
            App.AppOptions = GetOptions(e.Arguments);
            if (App.AppOptions == null)
            {
                return;
            }
            // ContainsKey is true even when Password is null, so a forwarded launch without a
            // password yields a null password instead of falling back to this process's
            // environment variable.
            App.PassedEnvVariables = new Dictionary<string, string>() { { TDH_SERVER_PASSWORD, App.AppOptions.Password } };
  
            // cannot directly call shared Windows collections for re-entrancy
            // so pass on work to application's main thread
            Application.Current.Dispatcher.BeginInvoke(
            System.Windows.Threading.DispatcherPriority.Normal,
            new Action(
            delegate
            {
                // initApp runs with the forwarded array; afterwards the window is activated or
                // shown unless the forwarded launch asked for silent mode.
                App.initApp(e.Arguments);
                if (!App.AppOptions.Silent)
                {
                    if (App.Current.MainWindow.Visibility == Visibility.Visible)
                    {
                        App.Current.MainWindow.Activate();
                    }
                    else
                    {
                        App.Current.MainWindow.Show();
                    }
                }
            }));
        }

        /// <summary>
        /// Handles one command line. Loads the persisted queue once, then acts on argument 1 only
        /// when at least one argument follows the executable path: an .xml slide file, /regserver,
        /// /unregserver, /connect followed by a link, or otherwise a slide path or server options.
        /// Each branch adds commands to the window, saves the queue and calls HandleAutomaticStart.
        /// </summary>
        public static void initApp(string[] argsarray)
        {
            // Relies on MainWindow having been created already; see Application_Startup.
            MainWindow window = (MainWindow)Application.Current.MainWindow;

            if (!QueueLoaded)
            {
                window.LoadQueue();
                QueueLoaded = true;
            }

            // With only the executable path nothing beyond loading the queue happens, and
            // PerformedRegOrUnregServerAction keeps its value.
            if (argsarray.Length >= 2)
            {
                PerformedRegOrUnregServerAction = false;

                // An argument containing a character from GetInvalidPathChars is only logged; no
                // command is created for it.
                if (argsarray[1].IndexOfAny(Path.GetInvalidPathChars()) != -1)
                {
                    // typically occurs for some sort of spurious character, e.g. "Ôªø"
                    ErrorLog.ErrorLogSingleton.Instance.AddStringLogToFile(CallerInfo.GetCurrent(), "##### Invalid characters in XML path: {0}", argsarray[1]);
                }
                else
                {
                    // The trimming writes back into the caller's array, so later branches and the
                    // caller see the cleaned value.
                    argsarray[1] = argsarray[1].Trim();

                    // a trailing '\' causes problems in string commands
                    argsarray[1] = argsarray[1].TrimEnd('\\');

                    FileInfo fi;
                    try
                    {
                        // FileInfo throws for malformed paths, for instance an unsupported path
                        // format; that ends the whole call after logging.
                        fi = new FileInfo(argsarray[1]);
                    }
                    catch
                    {
                        ErrorLog.ErrorLogSingleton.Instance.AddStringLogToFile(CallerInfo.GetCurrent(), "##### FileInfo failed on XML path: {0}", argsarray[1]);

                        return;
                    }

                    // The extension comparison is ordinal and case-sensitive: 'job.XML' is not
                    // read as a slide file and reaches the final else branch instead.
                    if (fi.Extension == ".xml")
                    {
                        try
                        {
                            List<Tuple<List<SlideData>, bool, List<string>, List<string>, List<SlideFormat>, List<SlideData>>> xmlResults;
                            // One tuple per <slide> element: Item1 input slides, Item2 the
                            // casecenter flag, Item3 to Item5 per-slide output folder, file and
                            // format, Item6 per-slide server destination or null for local output.
                            // Items 1 and 3 to 6 are parallel lists of equal length.
                            xmlResults = App.readSlidesXML(fi.FullName);

                            if (xmlResults != null)
                            {
                                foreach (Tuple<List<SlideData>, bool, List<string>, List<string>, List<SlideFormat>, List<SlideData>> xmlResult in xmlResults)
                                {
                                    // A false casecenter flag marks a viewer entry; if either
                                    // folder tree is showing, the window switches to the viewer
                                    // input layout: list cleared, source button set to its
                                    // indeterminate state, format index 0 and every input-type
                                    // panel hidden.
                                    if (!xmlResult.Item2)
                                    {
                                        if (window.treeviewInputFolder.Visibility == Visibility.Visible || window.treeviewServerFolder.Visibility == Visibility.Visible)
                                        {
                                            window.ClearListView();
                                            window.InitSelectAll();
                                            window.btnSource.IsThreeState = true;
                                            window.btnSource.IsChecked = null;
                                            window.comboboxInputFormat.SelectedIndex = 0;
                                            window.treeviewInputFolder.Visibility = Visibility.Hidden;
                                            window.treeviewServerFolder.Visibility = Visibility.Hidden;
                                            window.msgCaseViewerInput.Visibility = Visibility.Visible;
                                            window.containerActionForInputSlide.Visibility = Visibility.Hidden;
                                            window.inISyntax.Visibility = Visibility.Hidden;
                                            window.inAperio.Visibility = Visibility.Hidden;
                                            window.inDicom.Visibility = Visibility.Hidden;
                                            window.inHamamatsu.Visibility = Visibility.Hidden;
                                            window.inOmeTiff.Visibility = Visibility.Hidden;
                                            window.inRocheTiff.Visibility = Visibility.Hidden;
                                            window.inImage.Visibility = Visibility.Hidden;
                                        }
                                    }

                                    List<SlideData> slides = xmlResult.Item1;
                                    List<string> outputFolders = xmlResult.Item3;
                                    List<string> outputFiles = xmlResult.Item4;
                                    List<SlideFormat> slideFormats = xmlResult.Item5;
                                    List<SlideData> outputSlides = xmlResult.Item6;

                                    if (slides.Count > 0)
                                    {
                                        // All entries of one tuple are built from the attributes
                                        // of the same <slide> element, so the first entry's
                                        // server, session and credentials stand for the whole
                                        // tuple and one connection serves all of them.
                                        SlideData sdFirst = slides[0];
                                        SeClientConnectionHandler conHandler = null;

                                        // Without a user name the existing session id is attached;
                                        // with one, the server is attached under that user,
                                        // passing the session id along.
                                        if (xmlResults.Count > 0 && sdFirst.inputtype == FileType.FT_CC_SERVER)
                                        {
                                            if (sdFirst.username == null || sdFirst.username == string.Empty)
                                            {
                                                conHandler = ConnectionPoolSingleton.Instance.AttachSession(sdFirst.sessionid,
                                                    sdFirst.servername, sdFirst.secureconnection, sdFirst.utilization);
                                            }
                                            else
                                            {
                                                conHandler = ConnectionPoolSingleton.Instance.AttachServer(sdFirst.servername, sdFirst.username,
                                                    sdFirst.secureconnection, sdFirst.utilization, sdFirst.sessionid);
                                            }
                                        }

                                        // A connection whose slide and folder lookup returns
                                        // nonzero is discarded, so the loop below treats this
                                        // tuple's server slides as unconnected.
                                        if (sdFirst.inputtype == FileType.FT_CC_SERVER && conHandler != null &&
                                            ServerSlideHandling.GetSlideAndFolderParams(conHandler, sdFirst) != 0)
                                        {
                                            //ignore this entry
                                            ErrorLog.ErrorLogSingleton.Instance.AddStringLogToFile(CallerInfo.GetCurrent(), "##### Failed to read slide and folder params.");
                                            conHandler = null;
                                        }

                                        SeClientConnectionHandler conHandlerDestination = null;
                                        string username_destination = string.Empty;
                                        // The first non-null destination decides server, session
                                        // and security for every server-bound output of the tuple.
                                        // GetConnectionParams is called only to fill its last
                                        // argument, the user name, which is then written into each
                                        // output folder.
                                        if (outputSlides != null)
                                        {
                                            // outputSlides could contain null entry in cases where some of the slides are expected to be output locally
                                            SlideData sdOutputFirst = outputSlides.Find(x => x != null);
                                            if (sdOutputFirst != null)
                                            {
                                                conHandlerDestination = ConnectionPoolSingleton.Instance.AttachSession(sdOutputFirst.sessionid,
                                                sdOutputFirst.servername, sdOutputFirst.secureconnection, sdOutputFirst.utilization);

                                                if (conHandlerDestination != null)
                                                {
                                                    ClCHandlerConnectionType dummy0 = default;
                                                    string dummy1 = null;
                                                    bool dummy2 = false;
                                                    string dummy3 = null;
                                                    conHandlerDestination.GetConnectionParams(ref dummy0, ref dummy1, ref dummy2, ref dummy3, ref username_destination);
                                                }
                                            }
                                        }

                                        // Failures are caught and logged per slide, so one bad
                                        // entry does not stop the remaining ones.
                                        for (int i = 0; i < slides.Count; ++i)
                                        {
                                            SlideData slide = slides[i];
                                            try
                                            {
                                                if (slide.inputtype == FileType.FT_CC_SERVER)
                                                {
                                                    // After a successful lookup, server slides take
                                                    // name, user, display name, ccdata and path from
                                                    // sdFirst; for TMA entries this replaces the spot
                                                    // name read from the XML.
                                                    if (conHandler != null)
                                                    {
                                                        slide.name = sdFirst.name;

                                                        slide.username = sdFirst.username;
                                                        slide.displayname = sdFirst.displayname;
                                                        slide.ccdata = sdFirst.ccdata;
                                                        slide.path = sdFirst.path;
                                                    }
                                                }
                                                else
                                                {
                                                    // Local annotation entries get the annotation name
                                                    // appended for display, e.g. 'D:\s\a.mrxs' with
                                                    // annotation 'Region 1' becomes 'D:\s\a.mrxs -
                                                    // Region 1'.
                                                    if (slide.annotationdata != null && slide.annotationdata.annotationname != "")
                                                    {
                                                        slide.displayname += " - " + slide.annotationdata.annotationname;
                                                    }
                                                }

                                                // CaseViewer entries are only listed and selected,
                                                // not queued for conversion; the output format is
                                                // reset to the preferred setting for each one.
                                                if (slide.caller == CallerApp.CaseViewer)
                                                {
                                                    window.SetOutputFormat((SlideFormat)Converter.Properties.Settings.Default.PreferredOutputFormat);
                                                    window.listviewFiles.Items.Add(slide);
                                                    if (xmlResults.Count != 0)
                                                    { 
                                                        window.listviewFiles.SelectAll();
                                                        window.InitSelectAll();
                                                    }
                                                }
                                                else if (slide.caller == CallerApp.TMA)
                                                {
                                                    // A TMA entry needs an output entry at the same
                                                    // index; readSlidesXML keeps the lists parallel, and
                                                    // a count mismatch skips the entry.
                                                    if (outputSlides.Count != slides.Count)
                                                    {
                                                        continue;
                                                    }

                                                    Command tma_command = new Command
                                                    {
                                                        ID = window.OrderNumber,
                                                        Status = ConvertStatus.Queued,
                                                        ProgressText = returnStatusText(ConvertStatus.Queued),
                                                        finishedsuccess = false,
                                                        InputFormat = SlideFormat.SF_HL7,
                                                        InputType = slide.inputtype,
                                                        InputSlide = slide,
                                                        ThumbnailImage = slide.thumbnail,
                                                        swBarcodeParseRegex = string.Empty
                                                    };

                                                    // Without a source connection the command is still
                                                    // queued, but as NotConnected, with an empty user
                                                    // and the path replaced by the unresolved form from
                                                    // GenerateUnresolvedServerDisplayPath.
                                                    if (conHandler == null && slide.inputtype == FileType.FT_CC_SERVER)
                                                    {
                                                        tma_command.Status = ConvertStatus.NotConnected;
                                                        tma_command.ProgressText = returnStatusText(tma_command.Status);
                                                        tma_command.InputSlide.username = string.Empty;
                                                        tma_command.InputSlide.path = GenerateUnresolvedServerDisplayPath(
                                                            tma_command.InputSlide.secureconnection,
                                                            tma_command.InputSlide.servername,
                                                            tma_command.InputSlide.id);
                                                    }

                                                    // The default output format set here is overwritten
                                                    // below by the format from the XML.
                                                    tma_command.OutputFormat = (SlideFormat)Converter.DefaultParameters.MrxsInput.Default.MrxsInput_outputformat;
                                                    tma_command.swActionForInputSlideOfFinishedConversions = (int)SourcePostConversionAction.NoAction;

                                                    // A null destination means local output; folder and
                                                    // file are set only when both XML attributes were
                                                    // non-empty, otherwise they stay unset on the
                                                    // command.
                                                    if (outputSlides[i] == null)
                                                    {
                                                        //output should be local
                                                        if (outputFolders[i] != string.Empty && outputFiles[i] != string.Empty)
                                                        {
                                                            tma_command.OutputFolder = outputFolders[i];
                                                            tma_command.OutputFile = outputFiles[i];
                                                        }
                                                    }
                                                    else
                                                    {
                                                        //output should be server
                                                        if (conHandlerDestination == null)
                                                        {
                                                            // A missing destination connection marks the command
                                                            // NotConnected, but the server fields below are
                                                            // still filled.
                                                            tma_command.Status = ConvertStatus.NotConnected;
                                                            tma_command.ProgressText = returnStatusText(ConvertStatus.NotConnected);
                                                        }

                                                        SlideData sdOutput = outputSlides[i];
                                                        tma_command.OutputType = FileType.FT_CC_SERVER;
                                                        tma_command.OutputServerFolderType = ServerFolderType.SFT_CCFOLDER;
                                                        // The folder id comes from the XML's folderid
                                                        // attribute; the user name is the one read from the
                                                        // destination connection above.
                                                        tma_command.OutputServerFolder = new FolderData
                                                        {
                                                            servername = sdOutput.servername,
                                                            username = username_destination,
                                                            secureconnection = sdOutput.secureconnection,
                                                            sessionid = sdOutput.sessionid,
                                                            utilization = sdOutput.utilization,
                                                            id = sdOutput.id,
                                                        };
                                                        tma_command.OutputSlide = sdOutput;
                                                        // OutputFolder and OutputFile both show the
                                                        // unresolved destination: server name plus the
                                                        // folder id in brackets, behind the scheme prefix.
                                                        tma_command.OutputFolder = GenerateUnresolvedServerDisplayPath(
                                                            sdOutput.secureconnection,
                                                            sdOutput.servername,
                                                            sdOutput.id);
                                                        tma_command.OutputFile = tma_command.OutputFolder;
                                                    }

                                                    tma_command.OutputFormat = slideFormats[i];
                                                    // Each TMA command is added, the queue saved and
                                                    // processing triggered right away, so a failure in a
                                                    // later entry leaves the earlier ones queued.
                                                    window.AddExternalCommand(tma_command);
                                                    QueueDocument.Instance.Save();
                                                    window.SetToStarted(true);
                                                    window.HandleAutomaticStart();
                                                }
                                                else if (slide.caller == CallerApp.Scanner)
                                                {
                                                    // A wholeslide entry becomes a command with the MRXS
                                                    // input defaults; ResolveOutput then computes its
                                                    // destination, and an entry whose output cannot be
                                                    // resolved is logged and skipped.
                                                    Command scan_command = new Command
                                                    {
                                                        ID = window.OrderNumber,
                                                        Status = ConvertStatus.Queued,
                                                        ProgressText = returnStatusText(ConvertStatus.Queued),
                                                        finishedsuccess = false,
                                                        InputFormat = SlideFormat.SF_HL7,
                                                        InputType = slide.inputtype,
                                                        InputSlide = slide,
                                                        ThumbnailImage = slide.thumbnail,
                                                        swBarcodeParseRegex = string.Empty,
                                                    };

                                                    if (conHandler == null && slide.inputtype == FileType.FT_CC_SERVER)
                                                    {
                                                        scan_command.Status = ConvertStatus.NotConnected;
                                                        scan_command.ProgressText = returnStatusText(scan_command.Status);
                                                        scan_command.InputSlide.path = GenerateUnresolvedServerDisplayPath(
                                                            scan_command.InputSlide.secureconnection,
                                                            scan_command.InputSlide.servername,
                                                            scan_command.InputSlide.id);
                                                        // Without a connection the slide id becomes the name
                                                        // and a null user becomes an empty string.
                                                        scan_command.InputSlide.name = slide.id;

                                                        if (scan_command.InputSlide.username == null)
                                                        {
                                                            scan_command.InputSlide.username = string.Empty;
                                                        }
                                                    }

                                                    scan_command.OutputFormat = (SlideFormat)Converter.DefaultParameters.MrxsInput.Default.MrxsInput_outputformat;
                                                    // loadParameters replaces OutputFormat again when
                                                    // the settings contain an outputformat property.
                                                    loadParameters(scan_command, Converter.DefaultParameters.MrxsInput.Default);

                                                    var res = ResolveOutput(scan_command, window.SlideIsDirectory);
                                                    if (!res.Item1)
                                                    {
                                                        ErrorLog.ErrorLogSingleton.Instance.AddStringLogToFile(CallerInfo.GetCurrent(), "##### Failed to resolve output for external call.");
                                                        continue;
                                                    }

                                                    window.AddExternalCommand(scan_command);
                                                    window.UpdateQueuePostConnection(scan_command, false);
                                                    QueueDocument.Instance.Save();
                                                    window.HandleAutomaticStart();
                                                }
                                            }
                                            catch
                                            {
                                                ErrorLog.ErrorLogSingleton.Instance.AddStringLogToFile(CallerInfo.GetCurrent(), "##### Creating command for external call failed.");
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        catch
                        {
                            // An exception outside the per-slide try abandons the remaining tuples
                            // of this file.
                            ErrorLog.ErrorLogSingleton.Instance.AddStringLogToFile(CallerInfo.GetCurrent(), "##### Processing XML file for external call failed.");
                        }
                        finally
                        {
                            try
                            {
                                // The slide file is deleted whether or not processing succeeded; a
                                // failed delete is only logged.
                                System.IO.File.Delete(fi.FullName);
                            }
                            catch
                            {
                                ErrorLog.ErrorLogSingleton.Instance.AddStringLogToFile(CallerInfo.GetCurrent(), "##### Deleting XML file for external call failed: {0}", fi.FullName);
                            }
                        }
                    }
                    else if ("/regserver" == argsarray[1])
                    {
                        // /regserver and /unregserver must match argument 1 exactly; the flag they
                        // set makes Application_Startup shut down.
                        RegisterServerLink();
                    }
                    else if ("/unregserver" == argsarray[1])
                    {
                        UnregisterServerLink();
                    }
                    else if ("/connect" == argsarray[1])
                    {
                        // Requires exactly one argument after /connect, the link itself, which is
                        // the shape RegisterServerLink's shell command produces; any other count
                        // is ignored.
                        if (3 == argsarray.Length)
                        {
                            Command cmd = CreateCommandFromServerLink(argsarray[2], window.OrderNumber, window.SlideIsDirectory);

                            if (cmd != null)
                            {
                                window.AddExternalCommand(cmd);
                                window.RefreshSwitchDelete(cmd);

                                // The select-all checkbox is enabled only while the selected-files
                                // list has items.
                                if (window.listFilesSelected.Items.Count == 0)
                                {
                                    window.checkboxAllSelected.IsEnabled = false;
                                }
                                else
                                {
                                    window.checkboxAllSelected.IsEnabled = true;
                                }
                                QueueDocument.Instance.Save();
                                window.HandleAutomaticStart();
                            }
                        }
                    }
                    else
                    {
                        // Any other argument is a local path when it is the only one, else server
                        // options. The directory flag is the negation of
                        // OmeTiffMultipleSlidesInDirectories: when several OME-TIFF slides may
                        // share a directory, each master file becomes its own command.
                        List<Command> cmds = CreateCommandsFromArgument(argsarray, window.OrderNumber,
                            !Converter.Properties.Settings.Default.OmeTiffMultipleSlidesInDirectories,
                            Converter.Properties.Settings.Default.OmeTiffExpectDedicatedMasterFiles);

                        if (cmds != null)
                        {
                            foreach (var cmd in cmds)
                            {
                                if (cmd != null)
                                {
                                    window.AttachServers(cmd, new List<Tuple<string, string, bool>>());
                                    window.AddExternalCommand(cmd);
                                    window.RefreshSwitchDelete(cmd);
                                }
                            }

                            if (window.listFilesSelected.Items.Count == 0)
                            {
                                window.checkboxAllSelected.IsEnabled = false;
                            }
                            else
                            {
                                window.checkboxAllSelected.IsEnabled = true;
                            }
                            QueueDocument.Instance.Save();
                            window.HandleAutomaticStart();
                        }
                    }
                }
            }
        }

        #region IDisposable Support
        private bool disposedValue = false; // Biphehlt für überflüssige Aufrufe.

        /// <summary>
        /// @brief Method to dispose the dll library by f.e. closing connections.
        ///
        /// @param disposing TRUE if manual dispose object else FALSE.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // disposedValue makes repeated calls do nothing.
            if (!disposedValue)
            {
                if (disposing)
                {
                    _singleInstance.Dispose();
                    _serviceProvider.Dispose();
                }

                disposedValue = true;
            }
        }

        /// <summary>
        /// Public entry of the dispose pattern; GC.SuppressFinalize has an effect only if a
        /// finalizer exists.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

       #endregion
        /// <summary>
        /// Copies every property of a settings object onto the command. The part after the first
        /// underscore selects the target, e.g. 'MrxsInput_outputformat' gives 'outputformat'; a
        /// name without underscore is used whole, because IndexOf returns -1 and Substring(0) keeps
        /// everything. Unknown suffixes are ignored and matching is case-sensitive. A failed
        /// conversion throws to the caller.
        /// </summary>
        private static void loadParameters(Command c, ApplicationSettingsBase settings)
        {
            foreach (SettingsPropertyValue property in settings.PropertyValues)
            {
                String name = property.Name;
                // identify command
                int index = name.IndexOf('_');
                String command = name.Substring(index + 1);

                switch (command)
                {
                    case "outputformat":
                        // The stored integer is cast to SlideFormat; an integer without a matching
                        // member is kept as that numeric value.
                        c.OutputFormat = (SlideFormat)Convert.ToInt32(property.PropertyValue);
                        break;

                    case "outputfolder":
                        c.OutputFolder = property.PropertyValue.ToString();
                        break;

                    case "outputtype":
                        c.OutputType = (FileType)Convert.ToInt32(property.PropertyValue);
                        break;

                    // Each connection key creates OutputConnection on first use, so the order in
                    // which the settings enumerate their properties does not matter.
                    case "outputserver":
                        if (c.OutputConnection == null)
                        {
                            c.OutputConnection = new ServerConnection();
                        }

                        c.OutputConnection.server = property.PropertyValue.ToString();
                        break;

                    case "outputusername":
                        if (c.OutputConnection == null)
                        {
                            c.OutputConnection = new ServerConnection();
                        }

                        c.OutputConnection.username = property.PropertyValue.ToString();
                        break;

                    case "outputpassword":
                        if (c.OutputConnection == null)
                        {
                            c.OutputConnection = new ServerConnection();
                        }

                        // Stored passwords are protected strings; when Unprotect fails the
                        // password becomes empty instead of throwing.
                        c.OutputConnection.password = Common.StringProtection.Unprotect(property.PropertyValue.ToString(), out string outputPassword) ? outputPassword : string.Empty;
                        break;

                    case "outputsecureconnection":
                        if (c.OutputConnection == null)
                        {
                            c.OutputConnection = new ServerConnection();
                        }

                        c.OutputConnection.secure = Convert.ToBoolean(property.PropertyValue);
                        break;

                    case "outpututilization":
                        if (c.OutputConnection == null)
                        {
                            c.OutputConnection = new ServerConnection();
                        }

                        // int.Parse of the value's text; non-numeric text throws out of
                        // loadParameters.
                        c.OutputConnection.utilization = int.Parse(property.PropertyValue.ToString());
                        break;

                    // Only the folder id comes from settings; ResolveOutput later replaces the
                    // whole FolderData with the folder the server returns.
                    case "outputserverfolder":
                        if(c.OutputServerFolder == null) 
                        {
                            c.OutputServerFolder = new FolderData();
                        }
                        c.OutputServerFolder.id = property.PropertyValue.ToString();
                        break;

                    // The comma is replaced by a dot before invariant parsing, so '-0,3' and
                    // '-0.3' both give -0.3 whatever the UI culture.
                    case "hamamatsubrightness":
                        {
                            //"-0,3"
                            c.swHamaBrightness = Convert.ToDouble(property.PropertyValue.ToString().Replace(",", "."), CultureInfo.InvariantCulture);
                            break;
                        }

                    case "hamamatsucontrast":
                        {
                            c.swHamaContrast = Convert.ToDouble(property.PropertyValue.ToString().Replace(",", "."), CultureInfo.InvariantCulture);
                            break;
                        }

                    case "hamamatsugamma":
                        {
                            //1.000000"
                            c.swHamaGamma = Convert.ToDouble(property.PropertyValue.ToString().Replace(",", "."), CultureInfo.InvariantCulture);
                            break;
                        }

                    case "rotate":
                        c.swRotate = Convert.ToBoolean(property.PropertyValue);
                        break;

                    case "transferonly":
                        c.swTransferOnly = Convert.ToBoolean(property.PropertyValue);
                        break;

                    case "ExtendedFocusOnly":
                        c.swExtendedFocusOnly = Convert.ToBoolean(property.PropertyValue);
                        break;

                    case "ActionForInputSlideOfFinishedConversions":
                        c.swActionForInputSlideOfFinishedConversions = int.Parse(property.PropertyValue.ToString());
                        break;

                    case "ActionForInputSlideOfWarningConversions":
                        c.swActionForInputSlideOfWarningConversions = int.Parse(property.PropertyValue.ToString());
                        break;

                    case "ActionForInputSlideOfFailedConversions":
                        c.swActionForInputSlideOfFailedConversions = int.Parse(property.PropertyValue.ToString());
                        break;

                    case "FinishedMoveFolder":
                        c.swFinishedMoveFolder = property.PropertyValue.ToString();
                        break;

                    case "WarningMoveFolder":
                        c.swWarningMoveFolder = property.PropertyValue.ToString();
                        break;

                    case "FailedMoveFolder":
                        c.swFailedMoveFolder = property.PropertyValue.ToString();
                        break;

                    case "basicoffset":
                        c.swDicomBasicOffset = Convert.ToBoolean(property.PropertyValue);
                        break;

                    case "pixelaccuracy":
                        c.swDicomPixelAcc = Convert.ToInt32(property.PropertyValue);
                        break;

                    case "xyaccuracy":
                        c.swDicomXYAcc = Convert.ToInt32(property.PropertyValue);
                        break;

                    case "depthaccuracy":
                        c.swDicomDepthAcc = Convert.ToInt32(property.PropertyValue);
                        break;

                    case "sharedplanepos":
                        c.swDicomPlanePos = Convert.ToBoolean(property.PropertyValue);
                        break;

                    case "sharedopticalref":
                        c.swDicomOpticalRef = Convert.ToBoolean(property.PropertyValue);
                        break;

                    case "tilepool":
                        c.swDicomTilePool = Convert.ToInt32(property.PropertyValue);
                        break;

                    case "tiffcompressionchange":
                        c.swTiffCompressionChange = Convert.ToBoolean(property.PropertyValue);
                        break;

                    case "tiffcompressiontype":
                        c.swTiffCompressionType = Convert.ToInt32(property.PropertyValue);
                        break;

                    case "tiffcompressionrate":
                        c.swTiffCompressionRate = Convert.ToInt32(property.PropertyValue);
                        break;

                    case "tiledtiffcompressiontype":
                        c.swTiledTiffCompressionType = Convert.ToInt32(property.PropertyValue);
                        break;

                    case "tiledtiffcompressionrate":
                        c.swTiledTiffCompressionRate = Convert.ToInt32(property.PropertyValue);
                        break;

                    case "tiledtiffcolor":
                        c.swTiledTiffColor = Convert.ToInt32(property.PropertyValue);
                        break;

                    case "tiffsize":
                        c.swTiffType = Convert.ToInt32(property.PropertyValue);
                        break;

                    case "tiffzerobasedindex":
                        c.swTiffZeroBasedIndex = Convert.ToBoolean(property.PropertyValue);
                        break;

                    case "NonTiledTiffOutput":
                        c.swNonTiledTiffOutput = Convert.ToBoolean(property.PropertyValue);
                        break;

                    case "NonTiledTiffAutoSelectZoomLevel":
                        c.swNonTiledTiffAutoSelectZoomLevel = Convert.ToBoolean(property.PropertyValue);
                        break;

                    // One resolution value sets both axes.
                    case "resolution":
                        c.swXResolution = Convert.ToDouble(property.PropertyValue, CultureInfo.InvariantCulture);
                        c.swYResolution = Convert.ToDouble(property.PropertyValue, CultureInfo.InvariantCulture);
                        break;

                    case "archiveannotations":
                        c.swArchiveAnnotations = Convert.ToBoolean(property.PropertyValue);
                        break;

                    // The stored object is cast to the enum directly rather than converted like
                    // the other numeric settings.
                    case "outputservertype":
                        c.OutputServerFolderType = (ServerFolderType)(property.PropertyValue);
                        break;

                    case "outputbarcoderegex":
                        c.swBarcodeParseRegex = property.PropertyValue.ToString();
                        break;

                    case "zoomlevelresolution":
                        c.swZoomlevelResolution = int.Parse(property.PropertyValue.ToString());
                        break;

                    case "copyorganstaining":
                        c.swCopyOrganStaining = Convert.ToBoolean(property.PropertyValue);
                        break;

                    // True selects the barcode as source, false the slide name.
                    case "ServerSideBarcodeParsingUseBarcode":
                        c.OutputBarcodeSource = Convert.ToBoolean(property.PropertyValue) ? BarcodeSource.BCS_BARCODE : BarcodeSource.BCS_SLIDENAME;
                        break;

                    case "TiledTiffFileGeneration":
                        c.swTiledTiffFileGeneration = int.Parse(property.PropertyValue.ToString());
                        break;

                    case "ChangeOutputMrxsCompression":
                        c.swChangeMrxsOutputCompression = Convert.ToBoolean(property.PropertyValue);
                        break;

                    case "SelectedOutputMrxsCompressionType":
                        c.swSelectedOutputMrxsCompressionType = int.Parse(property.PropertyValue.ToString());
                        break;

                    case "JpegInMrxsCompressionRate":
                        c.swJpegInMrxsCompressionRate = Convert.ToInt32(property.PropertyValue);
                        break;

                    case "AnonymizeSlide":
                        c.swAnonymizeSlide = Convert.ToBoolean(property.PropertyValue);
                        break;

                    case "ExportAnnotationMetadata":
                        c.swExportAnnotationMetadata = Convert.ToBoolean(property.PropertyValue);
                        break;

                    case "TileSize":
                        c.swOutputTileSize = Convert.ToInt32(property.PropertyValue);
                        break;

                    case "MaxNumberOfTransferredAnnotations":
                        c.swMaxNumberOfTransferredAnnotations = Convert.ToInt32(property.PropertyValue);
                        break;

                    case "DicomUseExtendedOffsetTable":
                        c.swDicomUseExtendedOffsetTable = Convert.ToBoolean(property.PropertyValue);
                        break;

                    case "DicomConvertAnnotations":
                        c.swDicomConvertAnnotations = Convert.ToBoolean(property.PropertyValue);
                        break;

                    case "DicomHostName":
                        c.swDicomHostName = property.PropertyValue.ToString();
                        break;

                    case "DicomScpAet":
                        c.swDicomScpAet = property.PropertyValue.ToString();
                        break;

                    case "DicomScpAec":
                        c.swDicomScpAec = property.PropertyValue.ToString();
                        break;

                    case "DicomScpTcpIpPort":
                        c.swDicomScpTcpIpPort = int.Parse(property.PropertyValue.ToString());
                        break;

                    case "DicomSendingThreadLimit":
                        c.swDicomSendingThreadLimit = int.Parse(property.PropertyValue.ToString());
                        break;

                    case "DicomPerformHardStop":
                        c.swDicomPerformHardStop = Convert.ToBoolean(property.PropertyValue);
                        break;

                    case "DicomSubtype":
                        c.swDicomSubtype = int.Parse(property.PropertyValue.ToString());
                        break;

                    case "SendDicomSeriesUID":
                        c.SendDicomSeriesUID = Convert.ToBoolean(property.PropertyValue);
                        break;

                    case "DicomStowRsURL":
                        c.swDicomStowRsURL = property.PropertyValue.ToString();
                        break;

                    case "DicomStowRsUserName":
                        c.swDicomStowRsUserName = property.PropertyValue.ToString();
                        break;

                    case "DicomStowRsPassword":
                        c.swDicomStowRsPassword = Common.StringProtection.Unprotect(property.PropertyValue.ToString(), out string stowRsPassword) ? stowRsPassword : string.Empty;
                        break;

                    case "DicomStowRsSendingThreadLimit":
                        c.swDicomStowRsSendingThreadLimit = int.Parse(property.PropertyValue.ToString());
                        break;

                    case "DicomStowRsPerformHardStop":
                        c.swDicomStowRsPerformHardStop = Convert.ToBoolean(property.PropertyValue);
                        break;

                    case "DicomStowRsTimeout":
                        c.swDicomStowRsTimeoutInSeconds = int.Parse(property.PropertyValue.ToString());
                        break;
                }

            }
        }

        /// <summary>
        /// Fills the source fields shared by all entries of a &lt;slide&gt; element. local='true'
        /// reads localpath; any other value reads hubaddress, https, sessionid and slideid, with
        /// username optional. A missing required attribute throws, which is logged and reported as
        /// false; readSlidesXML then returns null for the whole file.
        /// </summary>
        public static bool ReadCommonSlideDataFromXML(XmlNode slide, SlideData sd)
        {
            try
            {
                string path = "";
                string serverAddress = "";
                string https = "";
                string sessionID = "";
                string slideID = "";

                string local = slide.Attributes["local"].Value;
                // The thumbnail is reset here; readSlidesXML sets it from the slide's thumbnail
                // attribute only for annotation entries.
                sd.thumbnail = 0; 

                if (local == "true")
                {
                    path = slide.Attributes["localpath"].Value;

                    sd.inputtype = FileType.FT_LOCAL;

                    // For local input, name is the file name and displayname the full path, e.g.
                    // 'D:\s\a.svs' gives 'a.svs' and 'D:\s\a.svs'.
                    System.IO.FileInfo fi = new System.IO.FileInfo(path);
                    
                    sd.path = path;
                    sd.name = fi.Name;
                    sd.displayname = fi.FullName;
                }
                else
                {
                    serverAddress = slide.Attributes["hubaddress"].Value;
                    https = slide.Attributes["https"].Value;
                    sessionID = slide.Attributes["sessionid"].Value;
                    slideID = slide.Attributes["slideid"].Value;

                    var usernameAttr = slide.Attributes["username"];
                    if (usernameAttr != null)
                    {
                        sd.username = usernameAttr.Value;
                    }

                    sd.inputtype = FileType.FT_CC_SERVER;                
                    sd.id = slideID;
                    // Only the exact lowercase string 'true' selects a secure connection; 'True'
                    // or '1' do not.
                    sd.secureconnection = (https == "true" ? true : false);
                    sd.servername = serverAddress;
                    // A non-empty value matters because ResolveOutput rejects an input slide whose
                    // path is null or empty.
                    sd.path = "ezapath"; // dummy entry
                    // Server entries are shown by their id until initApp copies the looked-up
                    // display name.
                    sd.displayname = sd.id;
                    sd.sessionid = sessionID;
                }
            }
            catch (Exception e)
            {
                ErrorLog.ErrorLogSingleton.Instance.AddExceptionToLogFile(CallerInfo.GetCurrent(), e);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Parses an XML slide file into one tuple per &lt;slide&gt; element, in document order.
        /// The children choose a mode: one wholeslide (a Scanner entry), one or more annotations
        /// each with an optional shape and any number of output children, or direct output
        /// children; modes cannot be mixed. Any unexpected child, second shape, unknown output type
        /// or failed attribute read makes the whole result null, as does any exception, which is
        /// logged.
        /// </summary>
        public static List<Tuple<List<SlideData>, bool, List<string>, List<string>, List<SlideFormat>, List<SlideData>>> readSlidesXML(string xmlpath)
        {
            try
            {
                List<Tuple<List<SlideData>, bool, List<string>, List<string>, List<SlideFormat>, List<SlideData>>> retValueList = new List<Tuple<List<SlideData>, bool, List<string>, List<string>, List<SlideFormat>, List<SlideData>>>();
                using (XmlReader reader = XmlReader.Create(xmlpath))
                {
                    XmlDocument doc = new XmlDocument();
                    doc.Load(reader);

                    // GetElementsByTagName finds <slide> elements at any depth, not only under the
                    // root.
                    foreach (XmlNode slide in doc.GetElementsByTagName("slide"))
                    {
                        List<SlideData> inputSlides = new List<SlideData>();
                        List<string> outputFolders = new List<string>();
                        List<string> outputFiles = new List<string>();
                        List<SlideFormat> outputSlideFormats = new List<SlideFormat>();
                        List<SlideData> outputSlides = new List<SlideData>();
                        // casecenter becomes Item2: true for Scanner and output entries, false for
                        // viewer entries; with several annotations, the last annotation processed
                        // decides it.
                        bool casecenter = false;
                        bool annotation = false;
                        bool wholeSlide = false;
                        bool output = false;

                        foreach (XmlNode node in slide.ChildNodes)
                        {
                            // Several annotation children may follow one another; each is read
                            // against the same parent attributes.
                            if (node.Name == "annotation" && wholeSlide == false && output == false)
                            {
                                annotation = true;

                                SlideData sd = new SlideData();

                                // Source data always comes from the parent <slide>, so every entry
                                // of the element points at the same slide.
                                if (!ReadCommonSlideDataFromXML(slide, sd))
                                {
                                    return null;
                                }

                                // The optional thumbnail attribute must be an integer; non-numeric
                                // text throws and the whole read returns null.
                                var thumbAttribute = slide.Attributes["thumbnail"];
                                if (thumbAttribute != null)
                                {
                                    sd.thumbnail = Int32.Parse(thumbAttribute.Value);
                                }

                                AnnotationData ad = new AnnotationData();
                                // annotationid and annotationname are required; a missing one
                                // throws.
                                ad.annotationid = node.Attributes["annotationid"].Value;
                                ad.annotationname = node.Attributes["annotationname"].Value;

                                bool haveShape = false;
                                bool haveOutput = false;

                                foreach (XmlNode childNode in node.ChildNodes)
                                {
                                    // Only the first shape child is read; a second one falls
                                    // through to the final check below and aborts the read.
                                    if (childNode.Name == "shape" && haveShape == false)
                                    {
                                        haveShape = true;

                                        if (childNode.Attributes["type"].Value == "polygon")
                                        {
                                            // Polygon text is 'x y' pairs separated by commas.
                                            // Example: '10.7 20.2, 30 40.9' gives the points
                                            // (10,20) and (30,40) after flooring, stored as [10,
                                            // 30, 20, 40]: every x value first, then every y
                                            // value.
                                            var points = childNode.InnerText.Split(',');
                                            var xcoords = new long[points.Length];
                                            var ycoords = new long[points.Length];

                                            for (int i = 0; i < points.Length; ++i)
                                            {
                                                double dxValue = Double.Parse(points[i].Trim().Split(' ')[0].Trim(), CultureInfo.InvariantCulture);
                                                // Flooring rounds toward negative infinity, so -0.5
                                                // becomes -1; the floored double is printed and
                                                // parsed back as Int64.
                                                xcoords[i] = Int64.Parse(Math.Floor(dxValue).ToString());

                                                double dyValue = Double.Parse(points[i].Trim().Split(' ')[1].Trim(), CultureInfo.InvariantCulture);
                                                ycoords[i] = Int64.Parse(Math.Floor(dyValue).ToString());
                                            }

                                            var coords = new long[2 * points.Length];
                                            xcoords.CopyTo(coords, 0);
                                            ycoords.CopyTo(coords, xcoords.Length);

                                            ad.type = AnnotationType.POLYGON;
                                            ad.annotationcoords = coords;
                                        }
                                        else if (childNode.Attributes["type"].Value == "circle")
                                        {
                                            // Circle centre and radius are floored the same way
                                            // and stored as [x, y, radius]. A shape of any other
                                            // type leaves the annotation's type and coordinates
                                            // unset.
                                            double dxValue = Math.Floor(Double.Parse(childNode.Attributes["x"].Value, CultureInfo.InvariantCulture));
                                            long x = Int64.Parse(dxValue.ToString());

                                            double dyValue = Math.Floor(Double.Parse(childNode.Attributes["y"].Value, CultureInfo.InvariantCulture));
                                            long y = Int64.Parse(dyValue.ToString());

                                            double dRadius = Math.Floor(Double.Parse(childNode.Attributes["radius"].Value, CultureInfo.InvariantCulture));
                                            long radius = Int64.Parse(dRadius.ToString());

                                            var coords = new long[] { x, y, radius };

                                            ad.type = AnnotationType.CIRCLE;
                                            ad.annotationcoords = coords;
                                        }

                                        sd.annotationdata = ad;
                                    }
                                    else if (childNode.Name == "output")
                                    {
                                        haveOutput = true;

                                        // Each output child becomes its own TMA input entry that
                                        // copies the source fields and shares the one
                                        // AnnotationData object; its name is replaced by the
                                        // spotname attribute.
                                        SlideData osd = new SlideData
                                        {
                                            inputtype = sd.inputtype,
                                            path = sd.path,
                                            name = sd.name,
                                            displayname = sd.displayname,
                                            username = sd.username,
                                            id = sd.id,
                                            secureconnection = sd.secureconnection,
                                            servername = sd.servername,
                                            sessionid = sd.sessionid,
                                            thumbnail = sd.thumbnail,
                                            annotationdata = ad
                                        };
                                        osd.caller = CallerApp.TMA;
                                        osd.name = childNode.Attributes["spotname"].Value;

                                        var typeAttribute = childNode.Attributes["type"];
                                        bool local;
                                        // A missing type attribute or 'local' means local output,
                                        // 'server' means a server folder, and any other value
                                        // rejects the whole file.
                                        if (typeAttribute == null)
                                        {
                                            local = true;
                                        }
                                        else if (typeAttribute.Value == "local")
                                        {
                                            local = true;
                                        }
                                        else if (typeAttribute.Value == "server")
                                        {
                                            local = false;
                                        }
                                        else
                                        {
                                            return null;
                                        }

                                        SlideData osdOutput = null;
                                        if (!local)
                                        {
                                            // A server destination needs hubaddress, https,
                                            // sessionid and folderid; bool.Parse accepts 'true' or
                                            // 'false' in any case, and the folder id is stored as
                                            // the destination's id.
                                            osdOutput = new SlideData
                                            {
                                                inputtype = FileType.FT_CC_SERVER,
                                                utilization = 0,
                                                servername = childNode.Attributes["hubaddress"].Value,
                                                secureconnection = bool.Parse(childNode.Attributes["https"].Value),
                                                sessionid = childNode.Attributes["sessionid"].Value,
                                                id = childNode.Attributes["folderid"].Value,
                                                name = osd.name,
                                                ccdata = new CaseCenterSlideData()
                                            };

                                            var descriptionAttribute = childNode.Attributes["description"];
                                            osdOutput.ccdata.description = descriptionAttribute != null ? descriptionAttribute.Value : string.Empty;
                                            // Server-bound entries get no thumbnail.
                                            osd.thumbnail = 0;
                                        }

                                        SlideFormat outputSlideFormat;
                                        // Maps the format attribute to a SlideFormat; an unknown
                                        // value yields SF_HL7, the same as the MRXS value, and a
                                        // missing attribute throws.
                                        switch (childNode.Attributes["format"].Value)
                                        {
                                            case "TDH_FF_NOT_IMPLEMENTED":
                                                outputSlideFormat = SlideFormat.SF_NOT_IMPLEMENTED;
                                                break;
                                            case "TDH_FF_MRXS":
                                                outputSlideFormat = SlideFormat.SF_HL7;
                                                break;
                                            case "TDH_FF_NDPI":
                                                outputSlideFormat = SlideFormat.SF_NanoZoomer;
                                                break;
                                            case "TDH_FF_VMS":
                                                outputSlideFormat = SlideFormat.SF_VMS;
                                                break;
                                            case "TDH_FF_VMU":
                                                outputSlideFormat = SlideFormat.SF_VMU;
                                                break;
                                            case "TDH_FF_SVS":
                                                outputSlideFormat = SlideFormat.SF_Aperio;
                                                break;
                                            case "TDH_FF_SIS":
                                                outputSlideFormat = SlideFormat.SF_SIS;
                                                break;
                                            case "TDH_FF_ACI":
                                                outputSlideFormat = SlideFormat.SF_ACI;
                                                break;
                                            case "TDH_FF_AFI":
                                                outputSlideFormat = SlideFormat.SF_AFI;
                                                break;
                                            case "TDH_FF_NDPIS":
                                                outputSlideFormat = SlideFormat.SF_NDPIS;
                                                break;
                                            case "TDH_FF_SIMPLE_TIFF":
                                                outputSlideFormat = SlideFormat.SF_TIFF_SIMPLE;
                                                break;
                                            case "TDH_FF_TIFF":
                                                outputSlideFormat = SlideFormat.SF_TIFF;
                                                break;
                                            case "TDH_FF_JPG":
                                                outputSlideFormat = SlideFormat.SF_JPG;
                                                break;
                                            case "TDH_FF_PNG":
                                                outputSlideFormat = SlideFormat.SF_PNG;
                                                break;
                                            case "TDH_FF_BMP":
                                                outputSlideFormat = SlideFormat.SF_BMP;
                                                break;
                                            case "TDH_FF_JP2":
                                                outputSlideFormat = SlideFormat.SF_JP2;
                                                break;
                                            case "TDH_FF_JP2T":
                                                outputSlideFormat = SlideFormat.SF_JP2T;
                                                break;
                                            case "TDH_FF_OME_TIFF":
                                                outputSlideFormat = SlideFormat.SF_OME_TIFF;
                                                break;
                                            case "TDH_FF_ROCHE":
                                                outputSlideFormat = SlideFormat.SF_ROCHE_TIFF;
                                                break;
                                            case "TDH_FF_JPEGXR":
                                                outputSlideFormat = SlideFormat.SF_JPEG_XR;
                                                break;
                                            case "TDH_FF_DICOM":
                                                outputSlideFormat = SlideFormat.SF_DICOM;
                                                break;
                                            case "TDH_FF_FOLDER":
                                                outputSlideFormat = SlideFormat.SF_Folder;
                                                break;
                                            default:
                                                outputSlideFormat = SlideFormat.SF_HL7;
                                                break;
                                        }

                                        //  no useful output to server if output folder/file is missing
                                        var folderAttribute = childNode.Attributes["folder"];
                                        // Missing attributes become empty strings, which initApp
                                        // reads as no local destination.
                                        string outputFolder = (folderAttribute == null) ? string.Empty : folderAttribute.Value;

                                        var fileAttribute = childNode.Attributes["file"];
                                        string outputFile = (fileAttribute == null) ? string.Empty : fileAttribute.Value;

                                        // The five lists grow together here, keeping index i
                                        // aligned across inputs, folders, files, formats and
                                        // destinations.
                                        casecenter = true;
                                        inputSlides.Add(osd);
                                        outputFolders.Add(outputFolder);
                                        outputFiles.Add(outputFile);
                                        outputSlideFormats.Add(outputSlideFormat);
                                        outputSlides.Add(osdOutput);
                                    }
                                    else if (childNode.Name != "#comment")
                                    {
                                        return null;
                                    }
                                }

                                // An annotation without output children becomes a CaseViewer entry
                                // with empty destination data, format SF_HL7 and a null
                                // destination.
                                if (haveOutput == false)
                                {
                                    sd.caller = CallerApp.CaseViewer;
                                    casecenter = false;
                                    inputSlides.Add(sd);
                                    outputFolders.Add(string.Empty);
                                    outputFiles.Add(string.Empty);
                                    outputSlideFormats.Add(SlideFormat.SF_HL7);
                                    outputSlides.Add(null);
                                }
                            }
                            else if (node.Name == "wholeslide" && annotation == false && output == false && wholeSlide == false)
                            {
                                // wholeslide is accepted only before any other mode and only once;
                                // it yields one Scanner entry without destination, so initApp
                                // computes its output from the MRXS defaults.
                                wholeSlide = true;
                                SlideData sd = new SlideData();

                                if (!ReadCommonSlideDataFromXML(slide, sd))
                                {
                                    return null;
                                }

                                sd.caller = CallerApp.Scanner;
                                casecenter = true;
                                inputSlides.Add(sd);
                                outputFolders.Add(string.Empty);
                                outputFiles.Add(string.Empty);
                                outputSlideFormats.Add(SlideFormat.SF_HL7);
                                outputSlides.Add(null);
                            }
                            else if (node.Name == "output" && annotation == false && wholeSlide == false)
                            {
                                // Direct output children may repeat; each behaves like an
                                // annotation's output but carries no annotation data.
                                output = true;
                                SlideData sd = new SlideData();

                                if (!ReadCommonSlideDataFromXML(slide, sd))
                                {
                                    return null;
                                }

                                SlideData osd = new SlideData
                                {
                                    inputtype = sd.inputtype,
                                    path = sd.path,
                                    name = sd.name,
                                    displayname = sd.displayname,
                                    username = sd.username,
                                    id = sd.id,
                                    secureconnection = sd.secureconnection,
                                    servername = sd.servername,
                                    sessionid = sd.sessionid,
                                    thumbnail = sd.thumbnail,
                                    annotationdata = null
                                };
                                osd.caller = CallerApp.TMA;
                                osd.name = node.Attributes["spotname"].Value;

                                var typeAttribute = node.Attributes["type"];
                                bool local;
                                if (typeAttribute == null)
                                {
                                    local = true;
                                }
                                else if (typeAttribute.Value == "local")
                                {
                                    local = true;
                                }
                                else if (typeAttribute.Value == "server")
                                {
                                    local = false;
                                }
                                else
                                {
                                    return null;
                                }

                                SlideData osdOutput = null;
                                if (!local)
                                {
                                    osdOutput = new SlideData
                                    {
                                        inputtype = FileType.FT_CC_SERVER,
                                        utilization = 0,
                                        servername = node.Attributes["hubaddress"].Value,
                                        secureconnection = bool.Parse(node.Attributes["https"].Value),
                                        sessionid = node.Attributes["sessionid"].Value,
                                        id = node.Attributes["folderid"].Value,
                                        name = osd.name,
                                        ccdata = new CaseCenterSlideData()
                                    };

                                    var descriptionAttribute = node.Attributes["description"];
                                    osdOutput.ccdata.description = descriptionAttribute != null ? descriptionAttribute.Value : string.Empty;
                                    osd.thumbnail = 0;
                                }

                                SlideFormat outputSlideFormat;
                                switch (node.Attributes["format"].Value)
                                {
                                    case "TDH_FF_NOT_IMPLEMENTED":
                                        outputSlideFormat = SlideFormat.SF_NOT_IMPLEMENTED;
                                        break;
                                    case "TDH_FF_MRXS":
                                        outputSlideFormat = SlideFormat.SF_HL7;
                                        break;
                                    case "TDH_FF_NDPI":
                                        outputSlideFormat = SlideFormat.SF_NanoZoomer;
                                        break;
                                    case "TDH_FF_VMS":
                                        outputSlideFormat = SlideFormat.SF_VMS;
                                        break;
                                    case "TDH_FF_VMU":
                                        outputSlideFormat = SlideFormat.SF_VMU;
                                        break;
                                    case "TDH_FF_SVS":
                                        outputSlideFormat = SlideFormat.SF_Aperio;
                                        break;
                                    case "TDH_FF_SIS":
                                        outputSlideFormat = SlideFormat.SF_SIS;
                                        break;
                                    case "TDH_FF_ACI":
                                        outputSlideFormat = SlideFormat.SF_ACI;
                                        break;
                                    case "TDH_FF_AFI":
                                        outputSlideFormat = SlideFormat.SF_AFI;
                                        break;
                                    case "TDH_FF_NDPIS":
                                        outputSlideFormat = SlideFormat.SF_NDPIS;
                                        break;
                                    case "TDH_FF_SIMPLE_TIFF":
                                        outputSlideFormat = SlideFormat.SF_TIFF_SIMPLE;
                                        break;
                                    case "TDH_FF_TIFF":
                                        outputSlideFormat = SlideFormat.SF_TIFF;
                                        break;
                                    case "TDH_FF_JPG":
                                        outputSlideFormat = SlideFormat.SF_JPG;
                                        break;
                                    case "TDH_FF_PNG":
                                        outputSlideFormat = SlideFormat.SF_PNG;
                                        break;
                                    case "TDH_FF_BMP":
                                        outputSlideFormat = SlideFormat.SF_BMP;
                                        break;
                                    case "TDH_FF_JP2":
                                        outputSlideFormat = SlideFormat.SF_JP2;
                                        break;
                                    case "TDH_FF_JP2T":
                                        outputSlideFormat = SlideFormat.SF_JP2T;
                                        break;
                                    case "TDH_FF_OME_TIFF":
                                        outputSlideFormat = SlideFormat.SF_OME_TIFF;
                                        break;
                                    case "TDH_FF_ROCHE":
                                        outputSlideFormat = SlideFormat.SF_ROCHE_TIFF;
                                        break;
                                    case "TDH_FF_JPEGXR":
                                        outputSlideFormat = SlideFormat.SF_JPEG_XR;
                                        break;
                                    case "TDH_FF_DICOM":
                                        outputSlideFormat = SlideFormat.SF_DICOM;
                                        break;
                                    case "TDH_FF_FOLDER":
                                        outputSlideFormat = SlideFormat.SF_Folder;
                                        break;
                                    default:
                                        outputSlideFormat = SlideFormat.SF_HL7;
                                        break;
                                }

                                //  no useful output to server if output folder/file is missing
                                var folderAttribute = node.Attributes["folder"];
                                string outputFolder = (folderAttribute == null) ? string.Empty : folderAttribute.Value;

                                var fileAttribute = node.Attributes["file"];
                                string outputFile = (fileAttribute == null) ? string.Empty : fileAttribute.Value;

                                casecenter = true;
                                inputSlides.Add(osd);
                                outputFolders.Add(outputFolder);
                                outputFiles.Add(outputFile);
                                outputSlideFormats.Add(outputSlideFormat);
                                outputSlides.Add(osdOutput);
                            }
                            else if (node.Name != "#comment")
                            {
                                // Comment nodes are skipped; any other child rejects the whole
                                // file.
                                return null;
                            }
                        }


                        // A slide without mode children, e.g. '<slide local="true"
                        // localpath="..."/>', becomes a single CaseViewer entry.
                        if (annotation == false && wholeSlide == false && output == false)
                        {
                            SlideData sd = new SlideData();

                            if (!ReadCommonSlideDataFromXML(slide, sd))
                            {
                                return null;
                            }

                            sd.caller = CallerApp.CaseViewer;
                            sd.annotationdata = null;
                            casecenter = false;
                            inputSlides.Add(sd);
                            outputFolders.Add(string.Empty);
                            outputFiles.Add(string.Empty);
                            outputSlideFormats.Add(SlideFormat.SF_HL7);
                            outputSlides.Add(null);
                        }

                        retValueList.Add(new Tuple<List<SlideData>, bool, List<string>, List<string>, List<SlideFormat>, List<SlideData>>(inputSlides, casecenter, outputFolders, outputFiles, outputSlideFormats, outputSlides));
                    }

                    return retValueList;
                }
            }
            catch (Exception e)
            {
                ErrorLog.ErrorLogSingleton.Instance.AddExceptionToLogFile(CallerInfo.GetCurrent(), e);
                return null;
            }
        }

        /// <summary>
        /// Builds commands for a command line that is neither an XML file nor a link. args[0] is
        /// the executable, so exactly two entries mean a local path and more mean server options
        /// already parsed into AppOptions. Each command gets defaults from
        /// LoadParametersExternalCall and a destination from ResolveOutput; if either fails for any
        /// command the call returns null and drops earlier commands. Exceptions are logged and also
        /// give null.
        /// </summary>
        public static List<Command> CreateCommandsFromArgument(string[] args, int counter, bool bSlideIsDirectory, bool bExpectDedicatedMasterFiles)
        {
            try
            {
                Command command;
                List<Command> cmds = new List<Command>();

                // 0th argument of args is filename of the executable
                if (args.Length == 2)
                {
                    #region Local
                    List<String> listFilenames;
                    string filepath = args[1];

                    using (var formatchecker = new SlideConverterManaged.FormatChecker())
                    {
                        // The format checker inspects the path; OME-TIFF is handled apart because
                        // one directory can hold several master files and time series.
                        SlideFormat slideFormat = formatchecker.GetSlideFormat(filepath);

                        switch (slideFormat)
                        {
                            case SlideFormat.SF_OME_TIFF:
                                // In directory mode the whole path is one slide; the master-file
                                // lookup only confirms there is at least one.
                                if (bSlideIsDirectory)
                                {
                                    formatchecker.GetMasterFilesOfSlidesInDirectory(filepath, SlideFormat.SF_OME_TIFF, bExpectDedicatedMasterFiles, out var oMasterfilesAndTSIndices);
                                    int iNMasterfiles = 0;

                                    // The lookup returns a 2 by N object array: row 0 holds
                                    // time-series indices, row 1 master file names. Length counts
                                    // every cell, so a 2 by 3 array gives 6 / 2 = 3 master files.
                                    // Any other result counts as none.
                                    if (oMasterfilesAndTSIndices is object[,] array)
                                    {
                                        iNMasterfiles = array.Length / 2;
                                    }

                                    // With no master file no command is created and the method
                                    // returns an empty list.
                                    if (iNMasterfiles > 0)
                                    {
                                        FileInfo fi = new FileInfo(filepath);

                                        command = new Command
                                        {
                                            ID = counter,
                                            InputFormat = slideFormat,
                                            InputType = FileType.FT_LOCAL,
                                            Status = ConvertStatus.Queued,
                                            ProgressText = returnStatusText(ConvertStatus.Queued),
                                            finishedsuccess = false,
                                            InputSlide = new SlideData
                                            {
                                                inputtype = FileType.FT_LOCAL,
                                                path = filepath,
                                                name = fi.Name,
                                                displayname = fi.Name,
                                                servername = null,
                                                secureconnection = false,
                                                username = null,
                                                password = null,
                                                id = null,
                                                annotationdata = null,                                                
                                                caller = CallerApp.ExternalCommand
                                            }
                                        };

                                        // load default parameters and resolve output, i.e. create output paths
                                        if (!LoadParametersExternalCall(command) || !ResolveOutput(command, bSlideIsDirectory).Item1)
                                        {
                                            return null;
                                        }

                                        cmds.Add(command);
                                    }
                                }
                                else
                                {
                                    // Is it an input directory or an input file?
                                    // Are there any further directories in the input directory?
                                    if (System.IO.File.GetAttributes(filepath).HasFlag(System.IO.FileAttributes.Directory))
                                    {
                                        // A directory argument yields one command per master file
                                        // and time-series index found in it.
                                        formatchecker.GetMasterFilesOfSlidesInDirectory(filepath, SlideFormat.SF_OME_TIFF, bExpectDedicatedMasterFiles, out var oMasterfilesAndTSIndices);

                                        if (oMasterfilesAndTSIndices is object[,] array)
                                        {
                                            int iNMasterfiles = array.Length / 2;
                                            // IDs use counter++, so the first command gets counter
                                            // and each following one the next number.
                                            for (int j = 0; j < iNMasterfiles; j++)
                                            {
                                                int iTSIndex = (int)array[0, j];
                                                string strMasterfile = array[1, j] as string;

                                                object oInvolvedFiles = null;
                                                // Lists the files belonging to this master file and
                                                // index; the result is read as a string array.
                                                formatchecker.GetInvolvedFilesOfMasterFileInDirectory(filepath, strMasterfile, iTSIndex, SlideFormat.SF_OME_TIFF, out oInvolvedFiles);
                                                var involvedFiles = oInvolvedFiles as string[];

                                                // remove duplicates
                                                var involvedFilesWithoutDuplicates = new List<string>();
                                                // Null, empty and repeated names are dropped while
                                                // first-seen order is kept, e.g. ['a.tif', '',
                                                // 'a.tif', 'b.tif'] gives ['a.tif', 'b.tif'].
                                                for (var i = 0; i < involvedFiles.Length; i++)
                                                {
                                                    var involvedFile = involvedFiles[i];
                                                    if (!string.IsNullOrEmpty(involvedFile) && !involvedFilesWithoutDuplicates.Contains(involvedFile))
                                                        involvedFilesWithoutDuplicates.Add(involvedFile);
                                                }

                                                command = new Command
                                                {
                                                    ID = counter++,
                                                    InputFormat = slideFormat,
                                                    InputType = FileType.FT_LOCAL,
                                                    Status = ConvertStatus.Queued,
                                                    ProgressText = returnStatusText(ConvertStatus.Queued),
                                                    finishedsuccess = false,
                                                    ListInputSlideFilesToHandle = involvedFilesWithoutDuplicates,
                                                    InputSlide = new SlideData
                                                    {
                                                        inputtype = FileType.FT_LOCAL,
                                                        path = Path.Combine(filepath, strMasterfile),
                                                        name = strMasterfile,
                                                        displayname = ResourceLocalizer.GetString(XliffEnums.RESOURCES.labelTimeSeriesPostfix, strMasterfile, iTSIndex),
                                                        time_series_index = iTSIndex,
                                                        servername = null,
                                                        secureconnection = false,
                                                        username = null,
                                                        password = null,
                                                        id = null,
                                                        annotationdata = null,
                                                        caller = CallerApp.ExternalCommand
                                                    }
                                                };

                                                // load default parameters and resolve output, i.e. create output paths
                                                if (!LoadParametersExternalCall(command) || !ResolveOutput(command, bSlideIsDirectory).Item1)
                                                {
                                                    return null;
                                                }

                                                cmds.Add(command);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // A file argument is matched against the master files of
                                        // its parent folder; a file that is not a master file
                                        // produces no command.
                                        string parentDir = Path.GetDirectoryName(filepath);
                                        formatchecker.GetMasterFilesOfSlidesInDirectory(parentDir, SlideFormat.SF_OME_TIFF, bExpectDedicatedMasterFiles, out var oMasterfilesAndTSIndices);
                                        if (oMasterfilesAndTSIndices is object[,] array)
                                        {
                                            var strTheMasterfile = Path.GetFileName(filepath);
                                            int iNMasterfiles = array.Length / 2;
                                            for (int j = 0; j < iNMasterfiles; j++)
                                            {
                                                string strMasterfile = array[1, j] as string;
                                                // Master file names are compared exactly, including
                                                // case.
                                                if (strMasterfile != strTheMasterfile)
                                                    continue;

                                                int iTSIndex = (int)array[0, j];
                                                object oInvolvedFiles = null;
                                                formatchecker.GetInvolvedFilesOfMasterFileInDirectory(parentDir, strMasterfile, iTSIndex, SlideFormat.SF_OME_TIFF, out oInvolvedFiles);
                                                var involvedFiles = oInvolvedFiles as string[];

                                                // remove duplicates
                                                var involvedFilesWithoutDuplicates = new List<string>();
                                                for (var i = 0; i < involvedFiles.Length; i++)
                                                {
                                                    var involvedFile = involvedFiles[i];
                                                    if (!string.IsNullOrEmpty(involvedFile) && !involvedFilesWithoutDuplicates.Contains(involvedFile))
                                                        involvedFilesWithoutDuplicates.Add(involvedFile);
                                                }

                                                command = new Command
                                                {
                                                    ID = counter++,
                                                    InputFormat = slideFormat,
                                                    InputType = FileType.FT_LOCAL,
                                                    Status = ConvertStatus.Queued,
                                                    ProgressText = returnStatusText(ConvertStatus.Queued),
                                                    finishedsuccess = false,
                                                    ListInputSlideFilesToHandle = involvedFilesWithoutDuplicates,
                                                    InputSlide = new SlideData
                                                    {
                                                        inputtype = FileType.FT_LOCAL,
                                                        path = Path.Combine(parentDir, strMasterfile),
                                                        name = strMasterfile,
                                                        displayname = ResourceLocalizer.GetString(XliffEnums.RESOURCES.labelTimeSeriesPostfix, strMasterfile, iTSIndex),
                                                        time_series_index = iTSIndex,
                                                        servername = null,
                                                        secureconnection = false,
                                                        username = null,
                                                        password = null,
                                                        id = null,
                                                        annotationdata = null,
                                                        caller = CallerApp.ExternalCommand
                                                    }
                                                };

                                                // load default parameters and resolve output, i.e. create output paths
                                                if (!LoadParametersExternalCall(command) || !ResolveOutput(command, bSlideIsDirectory).Item1)
                                                {
                                                    return null;
                                                }

                                                cmds.Add(command);
                                            }
                                        }
                                    }
                                }
                                break;

                            default:
                                {
                                // Every other format, unrecognized ones included, becomes one
                                // command; LoadParametersExternalCall then rejects formats it has
                                // no settings for, which makes the call return null.
                                FileInfo fi = new FileInfo(filepath);
                                command = new Command
                                {
                                    ID = counter,
                                    InputFormat = slideFormat,
                                    InputType = FileType.FT_LOCAL,
                                    Status = ConvertStatus.Queued,
                                    ProgressText = returnStatusText(ConvertStatus.Queued),
                                    finishedsuccess = false,
                                    InputSlide = new SlideData
                                    {
                                        inputtype = FileType.FT_LOCAL,
                                        path = filepath,
                                        name = fi.Name,
                                        displayname = fi.Name,
                                        servername = null,
                                        secureconnection = false,
                                        username = null,
                                        password = null,
                                        id = null,
                                        annotationdata = null,
                                        caller = CallerApp.ExternalCommand
                                    }
                                };

                                // load default parameters and resolve output, i.e. create output paths
                                if (!LoadParametersExternalCall(command) || !ResolveOutput(command, bSlideIsDirectory).Item1)
                                {
                                    return null;
                                }

                                cmds.Add(command);
                                break;
                                }
                        }
                    }
                    #endregion localizedtext
                }
                else
                {
                    #region Server
                    // Server branch: the slide comes from the parsed options and always uses the
                    // MRXS input defaults.
                    command = new Command
                    {
                        ID = counter,
                        InputFormat = SlideFormat.SF_HL7,
                        InputType = FileType.FT_CC_SERVER,
                        Status = ConvertStatus.Queued,
                        ProgressText = returnStatusText(ConvertStatus.Queued),
                        finishedsuccess = false
                    };

                    // Missing options become empty strings, so the display path can still be built
                    // from whatever was given.
                    string strServerName = App.AppOptions.ServerAddress ?? String.Empty;
                    string strUserName = App.AppOptions.UserName ?? String.Empty;
                    string strSlideID = App.AppOptions.SlideID ?? String.Empty;
                    // SecureConnection is true unless it is absent, '0' or 'false' in any case;
                    // '1', 'yes' and 'TRUE' all mean secure.
                    bool bSecureConnection = App.AppOptions.SecureConnection != null &&
                                             App.AppOptions.SecureConnection != "0" && App.AppOptions
                                                 .SecureConnection
                                                 .ToLower() != "false"
                        ? true
                        : false;
                    string strDisplayPath =
                        App.GenerateUnresolvedServerDisplayPath(bSecureConnection, strServerName, strSlideID);

                    string strPasswd = null;
                    // The password comes from this process's environment variable, but a value
                    // forwarded by a second instance in PassedEnvVariables takes precedence.
                    IDictionary environmentVariables = Environment.GetEnvironmentVariables();
                    if (environmentVariables.Contains(TDH_SERVER_PASSWORD))
                    {
                        strPasswd = environmentVariables[TDH_SERVER_PASSWORD] as string;
                        environmentVariables.Remove(TDH_SERVER_PASSWORD);
                    }

                    if (App.PassedEnvVariables != null && App.PassedEnvVariables.ContainsKey(TDH_SERVER_PASSWORD))
                    {
                        strPasswd = App.PassedEnvVariables[TDH_SERVER_PASSWORD];
                    }

                    // Path, name and display name all use the unresolved display path built above.
                    command.InputSlide = new SlideData
                    {
                        inputtype = FileType.FT_CC_SERVER,
                        path = strDisplayPath,
                        name = strDisplayPath,
                        displayname = strDisplayPath,
                        servername = strServerName,
                        secureconnection = bSecureConnection,
                        username = strUserName,
                        password = strPasswd,
                        id = strSlideID,
                        annotationdata = null,
                        caller = CallerApp.Scanner
                    };

                    // load default parameters
                    if (!LoadParametersExternalCall(command) || !ResolveOutput(command, bSlideIsDirectory).Item1)
                    {
                        return null;
                    }

                    cmds.Add(command);
                    #endregion server
                }

                return cmds;
            }
            catch (Exception e)
            {
                ErrorLog.ErrorLogSingleton.Instance.AddExceptionToLogFile(CallerInfo.GetCurrent(), e);
                return null;
            }
        }

        /// <summary>
        /// Turns an 'mcnv:' or 'mcnvdx:' link into one server command. The link must parse with
        /// ParseLink, name the SendSlide command and carry HUBIP, HUBSecure, a session id and
        /// sldid; the session key is 'CmSession' for mcnvdx and 'sid' for mcnv. Returns null for
        /// anything else, for failed parameter loading or output resolution, and on exceptions,
        /// which are logged.
        /// </summary>
        public static Command CreateCommandFromServerLink(string strServerLink, int counter, bool bSlideIsDirectory)
        {
            try
            {
                string      strProtocol;
                string      strCommand;
                List <Tuple<string, string>> lKeyValuePairs;
                if (false == ParseLink(strServerLink, true, out strProtocol, out strCommand, out lKeyValuePairs))
                {
                    return null;
                }

                // mcnvdx links use utilization 1 and mcnv links 0; the value goes to the session
                // attach and onto the slide.
                int iUtilization        = ("mcnvdx" == strProtocol) ? 1 : 0;

                if (("mcnvdx" == strProtocol) || ("mcnv" == strProtocol))
                {
                    if ("SendSlide" == strCommand)
                    {
                        // The query is parsed again with HttpUtility, which URL-decodes values,
                        // e.g. 'a%20b' becomes 'a b'.
                        var      params_  = HttpUtility.ParseQueryString(new Uri(strServerLink).Query);

                        string   strHubIP        = params_.Get("HUBIP");
                        string   strHubSecure    = params_.Get("HUBSecure");
                        string   strSessionID    =  ("mcnvdx" == strProtocol) ? params_.Get("CmSession") : params_.Get("sid");
                        string   strSlideID      = params_.Get("sldid");

                        if ((null != strHubIP) && (null != strHubSecure) && (null != strSessionID) && (null != strSlideID))
                        {
                            string strUserName      = String.Empty;
                            bool bSecureConnection  = false;

                            // HUBSecure must equal 'true' ignoring case; any other value means a
                            // plain connection.
                            if ((null != strHubSecure) && (0 == String.Compare(strHubSecure, "true", true)))
                            {
                                bSecureConnection   = true;
                            }
                            string strDisplayPath   = App.GenerateUnresolvedServerDisplayPath(bSecureConnection, strHubIP, strSlideID);

                            //  ignore anonymization flag for MCNX command
                            var conHandler = ConnectionPoolSingleton.Instance.AttachSession(strSessionID, strHubIP, bSecureConnection, iUtilization);
                            // If attaching fails the command is still created, with status
                            // NotConnected, an empty user name and the unresolved display path.
                            if (null != conHandler)
                            {
                                ClCHandlerConnectionType dummy0 = default;
                                string   dummy1 = null;
                                bool     dummy2 = false;
                                string   dummy3 = null;
                                // Only the last argument is used: it receives the user name of the
                                // attached session.
                                conHandler.GetConnectionParams(
                                                          ref dummy0,
                                                          ref dummy1,
                                                          ref dummy2,
                                                          ref dummy3,
                                                          ref strUserName);

                                SlideData sd    = new SlideData
                                                  {
                                                    servername        = strHubIP,
                                                    username          = strUserName,
                                                    sessionid         = strSessionID,
                                                    id                = strSlideID,
                                                    secureconnection  = bSecureConnection,
                                                    utilization       = iUtilization,
                                                  };

                                // A zero result means the lookup succeeded and its display path
                                // replaces the unresolved one.
                                if (0 == ServerSlideHandling.GetSlideAndFolderParams(conHandler, sd))
                                {
                                    strDisplayPath  = sd.displaypath;
                                }
                            }

                            ConvertStatus enInitStatus  = (null != conHandler) ? ConvertStatus.Queued : ConvertStatus.NotConnected;

                            Command cmd = new Command
                            {
                                ID                = counter,
                                InputFormat       = SlideFormat.SF_HL7,
                                InputType         = FileType.FT_CC_SERVER,
                                Status            = enInitStatus,
                                ProgressText      = returnStatusText(enInitStatus),
                                finishedsuccess   = false,
                            };

                            cmd.InputSlide =  new SlideData
                                              {
                                                inputtype        = FileType.FT_CC_SERVER,
                                                path             = strDisplayPath,
                                                name             = strSlideID,
                                                displayname      = strDisplayPath,
                                                servername       = strHubIP,
                                                sessionid        = strSessionID,
                                                username         = strUserName,
                                                password         = String.Empty,
                                                secureconnection = bSecureConnection,
                                                utilization      = iUtilization,
                                                id               = strSlideID,
                                                annotationdata   = null,
                                                caller           = CallerApp.ServerLink
                                              };

                            // InputUtilization mirrors the protocol, and each protocol loads its
                            // own settings class: RX for mcnv, DX for mcnvdx.
                            if ("mcnv" == strProtocol)
                            {
                                cmd.InputUtilization = 0;
                                if ((true == LoadParametersServerLinkRX(cmd)) && (true == ResolveOutput(cmd, bSlideIsDirectory).Item1))
                                {
                                    return cmd;
                                }
                            }
                            else if ("mcnvdx" == strProtocol)
                            {
                                //  mark that the anonymization settings SHALL be used (if neither Convert nor ExternalCmd:
                                cmd.InputUtilization = 1;
                                if ((true == LoadParametersServerLinkDX(cmd)) && (true == ResolveOutput(cmd, bSlideIsDirectory).Item1))
                                {
                                    //--- handle anonymization settings:
                                    // by default the command properties are loaded from the application settings (which may or may not use anonymization by default)
                                    // Link parameters, which are optionally existing in the server link, are used to overwrite the application settings.
                                    //
                                    // finally, the application settings are override by the server settings (if the server setting does not allow unanonymized slides, the MCNX settings MUST NOT BE USED).

                                    //  handle optional server link parameter
                                    string strAnonymously = params_.Get("AnonymizeSlide");
                                    // The link can only switch anonymization on: 'true' in any
                                    // case sets it, and any other value leaves the loaded setting
                                    // as it is.
                                    if ((null != strAnonymously) && (0 == String.Compare(strAnonymously, "true", true)))
                                    {
                                        cmd.swAnonymizeSlide = true;
                                    }

                                    // The server flag is checked only with a connection; without
                                    // one, the settings and link values stand.
                                    if (null != conHandler)
                                    {
                                        //  handle forced setting provided by the server (note: it is NOT evil to overwrite a explicitly set value)
                                        var bForceAnonymization = ConnectionPoolSingleton.Instance.GetForceAnonymizationFlag(conHandler, iUtilization);
                                        if (true == bForceAnonymization)
                                        {
                                            cmd.swAnonymizeSlide    = true;
                                        }
                                    }

                                    return cmd;
                                }
                            }
                        }
                    }
                }
                
                return null;
            }
            catch (Exception e)
            {
                ErrorLog.ErrorLogSingleton.Instance.AddExceptionToLogFile(CallerInfo.GetCurrent(), e);
                return null;
            }
        }

        /// <summary>
        /// Registers the URL schemes mcnv and mcnvdx under HKEY_CLASSES_ROOT. The empty 'URL
        /// Protocol' value marks each key as a scheme, and shell\open\command runs this executable
        /// with /connect and the quoted link, which Windows substitutes for %1. That yields exactly
        /// the three-entry command line initApp's /connect branch expects.
        /// </summary>
        private static void RegisterServerLink()
        {
            string exeFilePath = Process.GetCurrentProcess().MainModule.FileName;

            using (RegistryKey keyProtocol = Registry.ClassesRoot.CreateSubKey("mcnv"))
            {
                keyProtocol.SetValue("URL Protocol", "");
                using (RegistryKey keyProtocolShell = keyProtocol.CreateSubKey("shell"))
                {
                    using (RegistryKey keyProtocolShellOpen = keyProtocolShell.CreateSubKey("open"))
                    {
                        using (RegistryKey keyProtocolShellOpenCommand = keyProtocolShellOpen.CreateSubKey("command"))
                        {
                            keyProtocolShellOpenCommand.SetValue("", "\"" + exeFilePath + "\" /connect \"%1\"");
                        }
                    }
                }
            }

            {
                string exeFilePath2 = Process.GetCurrentProcess().MainModule.FileName;

                using (RegistryKey keyProtocol = Registry.ClassesRoot.CreateSubKey("mcnvdx"))
                {
                    keyProtocol.SetValue("URL Protocol", "");
                    using (RegistryKey keyProtocolShell = keyProtocol.CreateSubKey("shell"))
                    {
                        using (RegistryKey keyProtocolShellOpen = keyProtocolShell.CreateSubKey("open"))
                        {
                            using (RegistryKey keyProtocolShellOpenCommand = keyProtocolShellOpen.CreateSubKey("command"))
                            {
                                keyProtocolShellOpenCommand.SetValue("", "\"" + exeFilePath2 + "\" /connect \"%1\"");
                            }
                        }
                    }
                }

                // Set only after both keys are written; an exception while writing leaves it
                // false.
                App.PerformedRegOrUnregServerAction = true;
            }
        }

        /// <summary>
        /// Removes both scheme keys with their subkeys; passing false means a scheme that is not
        /// registered raises no exception.
        /// </summary>
        private static void UnregisterServerLink()
        {
            Registry.ClassesRoot.DeleteSubKeyTree("mcnv", false);
            Registry.ClassesRoot.DeleteSubKeyTree("mcnvdx", false);
            App.PerformedRegOrUnregServerAction = true;
        }

        /// <summary>
        /// Copies default settings for a local input chosen by format: MRXS, DICOM, SF_ISyntax,
        /// Aperio, Hamamatsu (NanoZoomer and NDPIS), OME-TIFF, Roche TIFF, or the shared image
        /// group. Any other format, SF_JP2T among them, returns false and the caller drops the
        /// command.
        /// </summary>
        public static bool LoadParametersExternalCall(Command cmd)
        {
            // create command configuration, loading parameters
            switch (cmd.InputFormat)
            {
                case SlideFormat.SF_HL7:
                    {
                        MrxsInput def = MrxsInput.Default;
                        SlideFormat oformat = (SlideFormat)def.MrxsInput_outputformat;
                        loadParameters(cmd, def);
                        break;
                    }

                case SlideFormat.SF_DICOM:
                    {
                        DicomInput def = DicomInput.Default;
                        SlideFormat oformat = (SlideFormat)def.DicomInput_outputformat;
                        loadParameters(cmd, def);
                        break;
                    }

                case SlideFormat.SF_ISyntax:
                    {
                        ISyntaxInput def = ISyntaxInput.Default;
                        SlideFormat oformat = (SlideFormat)def.ISyntaxInput_outputformat;
                        loadParameters(cmd, def);
                        break;
                    }

                case SlideFormat.SF_Aperio:
                    {
                        AperioInput def = AperioInput.Default;
                        SlideFormat oformat = (SlideFormat)def.AperioInput_outputformat;
                        loadParameters(cmd, def);
                        break;
                    }

                case SlideFormat.SF_NanoZoomer:
                case SlideFormat.SF_NDPIS:
                    {
                        // load default settings
                        HamamatsuInput def = HamamatsuInput.Default;
                        SlideFormat oformat = (SlideFormat)def.HamamatsuInput_outputformat;
                        loadParameters(cmd, def);
                        break;
                    }

                case SlideFormat.SF_OME_TIFF:
                    {
                        // load default settings
                        OmeTiffInput def = OmeTiffInput.Default;
                        SlideFormat oformat = (SlideFormat)def.OmeTiffInput_outputformat;
                        loadParameters(cmd, def);
                        break;
                    }

                case SlideFormat.SF_ROCHE_TIFF:
                    {
                        // load default settings
                        RocheTiffInput def = RocheTiffInput.Default;
                        SlideFormat oformat = (SlideFormat)def.RocheTiffInput_outputformat;
                        loadParameters(cmd, def);
                        break;
                    }

                case SlideFormat.SF_TIFF_SIMPLE: //this option is actually used (a general image case)
                case SlideFormat.SF_TIFF:
                case SlideFormat.SF_JPG:
                case SlideFormat.SF_PNG:
                case SlideFormat.SF_BMP:
                case SlideFormat.SF_JP2:
                case SlideFormat.SF_JPEG_XR:
                    {
                        // load default settings
                        ImageInput def = ImageInput.Default;
                        SlideFormat oformat = (SlideFormat)def.ImageInput_outputformat;
                        loadParameters(cmd, def);
                        break;
                    }

                default:
                    {
                        return false;
                    }
            }

            return true;
        }

        /// <summary>
        /// Server links from mcnv always carry SF_HL7 input, set by CreateCommandFromServerLink, so
        /// this returns true there.
        /// </summary>
        public static bool LoadParametersServerLinkRX(Command cmd)
        {
            switch (cmd.InputFormat)
            {
                case SlideFormat.SF_HL7:
                    {
                        ServerLinkMrxsInputRX def = ServerLinkMrxsInputRX.Default;
                        SlideFormat oformat = (SlideFormat)def.ServerLinkMrxsInputRX_outputformat;
                        loadParameters(cmd, def);
                        break;
                    }
                default:
                    {
                        return false;
                    }
            }

            return true;
        }

        /// <summary>
        /// Same as the RX variant but with the DX settings class, so mcnvdx links get their own
        /// defaults.
        /// </summary>
        public static bool LoadParametersServerLinkDX(Command cmd)
        {
            // create command configuration, loading parameters
            switch (cmd.InputFormat)
            {
                case SlideFormat.SF_HL7:
                    {
                        ServerLinkMrxsInputDX def = ServerLinkMrxsInputDX.Default;
                        SlideFormat oformat = (SlideFormat)def.ServerLinkMrxsInputDX_outputformat;
                        loadParameters(cmd, def);
                        break;
                    }
                default:
                    {
                        return false;
                    }
            }

            return true;
        }

        /// <summary>
        /// Directory-monitor counterpart of LoadParametersExternalCall with the DirMon settings
        /// classes and the same format grouping; unsupported formats return false.
        /// </summary>
        public static bool LoadParametersDirMonitor(Command cmd)
        {
            switch (cmd.InputFormat)
            {
                case SlideFormat.SF_HL7:
                    {
                        DirMonMrxsInput def = DirMonMrxsInput.Default;
                        SlideFormat oformat = (SlideFormat)def.DirMonMrxsInput_outputformat;
                        loadParameters(cmd, def);
                        break;
                    }

                case SlideFormat.SF_DICOM:
                    {
                        DirMonDicomInput def = DirMonDicomInput.Default;
                        SlideFormat oformat = (SlideFormat)def.DirMonDicomInput_outputformat;
                        loadParameters(cmd, def);
                        break;
                    }

                case SlideFormat.SF_ISyntax:
                    {
                        DirMonISyntaxInput def = DirMonISyntaxInput.Default;
                        SlideFormat oformat = (SlideFormat)def.DirMonISyntaxInput_outputformat;
                        loadParameters(cmd, def);
                        break;
                    }

                case SlideFormat.SF_Aperio:
                    {
                        DirMonAperioInput def = DirMonAperioInput.Default;
                        SlideFormat oformat = (SlideFormat)def.DirMonAperioInput_outputformat;
                        loadParameters(cmd, def);
                        break;
                    }

                case SlideFormat.SF_NanoZoomer:
                case SlideFormat.SF_NDPIS:
                    {
                        // load default settings
                        DirMonHamamatsuInput def = DirMonHamamatsuInput.Default;
                        SlideFormat oformat = (SlideFormat)def.DirMonHamamatsuInput_outputformat;
                        loadParameters(cmd, def);
                        break;
                    }

                case SlideFormat.SF_OME_TIFF:
                    {
                        DirMonOmeTiffInput def = DirMonOmeTiffInput.Default;
                        SlideFormat oformat = (SlideFormat)def.DirMonOmeTiffInput_outputformat;
                        loadParameters(cmd, def);
                        break;
                    }

                case SlideFormat.SF_ROCHE_TIFF:
                    {
                        DirMonRocheTiffInput def = DirMonRocheTiffInput.Default;
                        SlideFormat oformat = (SlideFormat)def.DirMonRocheTiffInput_outputformat;
                        loadParameters(cmd, def);
                        break;
                    }

                case SlideFormat.SF_TIFF_SIMPLE: //this option is actually used (a general image case)
                case SlideFormat.SF_TIFF:
                case SlideFormat.SF_JPG:
                case SlideFormat.SF_PNG:
                case SlideFormat.SF_BMP:
                case SlideFormat.SF_JP2:
                case SlideFormat.SF_JPEG_XR:
                    {
                        // load default settings
                        DirMonImageInput def = DirMonImageInput.Default;
                        SlideFormat oformat = (SlideFormat)def.DirMonImageInput_outputformat;
                        loadParameters(cmd, def);
                        break;
                    }

                default:
                    {
                        return false;
                    }
            }

            return true;
        }

        /// <summary>
        /// Computes where a command's output goes and writes OutputFile, OutputFolder and, for
        /// server output, OutputServerFolder. Returns (true, 0) on success and also when the output
        /// type and format combination has no rule, and (false, warning) on failure, where the
        /// warning comes from the server folder lookup and is 0 otherwise. Fails at once without an
        /// input slide or path, or for SF_NOT_IMPLEMENTED input.
        /// </summary>
        public static Tuple<bool, int> ResolveOutput(Command cmd, bool bSlideIsDirectory)
        {
            // input slide assigned?
            if (cmd.InputSlide == null || cmd.InputSlide.path == null || cmd.InputSlide.path == String.Empty || cmd.InputFormat == SlideFormat.SF_NOT_IMPLEMENTED)
            {
                return new Tuple<bool, int>(false, 0);
            }

            if (cmd.InputFormat == SlideFormat.SF_HL7)
            {
                // MRXS input to a local folder: the file name is the sanitized slide name plus an
                // optional annotation suffix.
                if (cmd.OutputType == FileType.FT_LOCAL)
                {
                    if (cmd.OutputFolder == String.Empty)
                    {
                        return new Tuple<bool, int>(false, 0);
                    }
                    string outputfolder = cmd.OutputFolder;
                    // A bare drive such as 'D:' gets a backslash, because Path.Combine('D:', 'x')
                    // would give the drive-relative 'D:x' instead of 'D:\x'.
                    if (outputfolder.EndsWith(":"))
                        outputfolder = outputfolder + @"\";
                    // ReplaceInvalidCharacters edits the name in place through ref.
                    string strFilename = cmd.InputSlide.name;
                    Converter.MainWindow.ReplaceInvalidCharacters(ref strFilename);

                    if (cmd.InputSlide.annotationdata != null && cmd.InputSlide.annotationdata.annotationname != null &&
                        cmd.InputSlide.annotationdata.annotationname != String.Empty)
                    {
                        strFilename = strFilename + " - " + cmd.InputSlide.annotationdata.annotationname;
                    }                    

                    // Only Aperio, Roche TIFF and XML outputs get an extension, and only when
                    // isFolderAdd is false. Example: folder 'D:\out', name 'S1', annotation 'A',
                    // Aperio output gives 'D:\out\S1 - A.svs'; other formats give 'D:\out\S1 - A'.
                    if (cmd.OutputFormat == SlideFormat.SF_Aperio)
                    {
                        cmd.OutputFile = Path.Combine(outputfolder, strFilename);
                        if (!cmd.isFolderAdd)
                            cmd.OutputFile += ".svs";
                    }
                    else if (cmd.OutputFormat == SlideFormat.SF_ROCHE_TIFF)
                    {
                        cmd.OutputFile = Path.Combine(outputfolder, strFilename);
                        if (!cmd.isFolderAdd)
                            cmd.OutputFile += ".tif";
                    }
                    else if (cmd.OutputFormat == SlideFormat.SF_XML)
                    {
                        cmd.OutputFile = Path.Combine(outputfolder, strFilename);
                        if (!cmd.isFolderAdd)
                            cmd.OutputFile += ".xml";                        
                    }
                    else
                    {
                        cmd.OutputFile = Path.Combine(outputfolder, strFilename);
                    }
                }
                else if (cmd.OutputType == FileType.FT_CC_SERVER && cmd.OutputFormat == SlideFormat.SF_HL7)
                {
                    // MRXS to server needs a connection and a folder. In CC-folder mode the id is
                    // resolved to the server's folder and the file is '<folder path>/<name>';
                    // otherwise the fixed root id is looked up and the file shows the server path
                    // followed by the auto-placement label in brackets.
                    if (cmd.OutputConnection == null || cmd.OutputServerFolder == null)
                    {
                        return new Tuple<bool, int>(false, 0);
                    }

                    string strFilename = cmd.InputSlide.name;

                    if (cmd.InputSlide.annotationdata != null && cmd.InputSlide.annotationdata.annotationname != String.Empty)
                    {
                        strFilename = strFilename + " - " + cmd.InputSlide.annotationdata.annotationname;
                    }                    
               
                    if (cmd.OutputServerFolderType == ServerFolderType.SFT_CCFOLDER)
                    {
                        if (cmd.OutputServerFolder.id == null)
                        {
                            return new Tuple<bool, int>(false, 0);
                        }

                        int iWarning;
                        // GetDefaultFolder returns null on failure and reports a warning code,
                        // which is passed back as Item2.
                        FolderData fold = ServerSlideHandling.GetDefaultFolder(cmd.OutputConnection.server, cmd.OutputConnection.secure, cmd.OutputConnection.utilization,
                                          cmd.OutputConnection.username, cmd.OutputConnection.password, cmd.OutputServerFolder.id, cmd.OutputServerFolder.sessionid, out iWarning);
                        if (fold == null)
                        {
                            return new Tuple<bool, int>(false, iWarning);
                        }

                        // The returned folder replaces the settings-based FolderData, so later
                        // code sees the server's folder data.
                        cmd.OutputServerFolder = fold;
                        cmd.OutputFolder = cmd.OutputServerFolder.path;
                        cmd.OutputFile = cmd.OutputServerFolder.path + "/" + strFilename;
                    }
                    else
                    {
                        int iWarning;
                        FolderData fold = ServerSlideHandling.GetDefaultFolder(cmd.OutputConnection.server, cmd.OutputConnection.secure, cmd.OutputConnection.utilization,
                                              cmd.OutputConnection.username, cmd.OutputConnection.password, "ROOTFOLDERGUID", cmd.OutputServerFolder.sessionid, out iWarning);
                        if (fold == null)
                        {
                            return new Tuple<bool, int>(false, iWarning);
                        }

                        cmd.OutputServerFolder = fold;
                        cmd.OutputFolder = cmd.OutputServerFolder.path;
                        cmd.OutputFile = cmd.OutputServerFolder.serverpath + " [" + ResourceLocalizer.GetString(XliffEnums.RESOURCES.labelPropertyBarcodeAutoPlacement) + "]";
                    }
                }
                else if (cmd.OutputType == FileType.FT_DICOM_SERVER && cmd.OutputFormat == SlideFormat.SF_DICOM)
                {
                    // A C-STORE destination with a port of zero or more shows host, port and both
                    // AE titles; a negative port shows only the host name. In the first case the
                    // slide name becomes the output folder.
                    if (cmd.swDicomScpTcpIpPort >= 0)
                    {
                        //here we need to use scan parameters
                        cmd.OutputFolder = cmd.InputSlide.name;
                        cmd.OutputFile = GenerateCStoreDisplayName(cmd.swDicomHostName, cmd.swDicomScpTcpIpPort, cmd.swDicomScpAet, cmd.swDicomScpAec);
                    }
                    else
                    {
                        cmd.OutputFolder = cmd.swDicomHostName;
                        cmd.OutputFile = cmd.swDicomHostName;
                    }
                }
                else if ( cmd.OutputType == FileType.FT_DICOM_SERVER_STOWRS && cmd.OutputFormat == SlideFormat.SF_DICOM )
                {
                    // output is written to the root directory of the WADO endpoint
                    cmd.OutputFolder = cmd.InputSlide.name;
                    // Display name: the endpoint URL followed by the localized user label and user
                    // name in brackets.
                    cmd.OutputFile = GenerateStowRSDisplayName(cmd.swDicomStowRsURL, cmd.swDicomStowRsUserName);
                }
            }
            else
            {
                // backwards compatibility
                if (cmd.InputFormat == SlideFormat.SF_NDPIS)
                {
                    // InputFormat is rewritten on the command itself, so after this call NDPIS
                    // input is stored as NanoZoomer and the listed image formats as SF_JPG.
                    cmd.InputFormat = SlideFormat.SF_NanoZoomer;
                }
                else if (cmd.InputFormat == SlideFormat.SF_BMP ||
                         cmd.InputFormat == SlideFormat.SF_PNG ||
                         cmd.InputFormat == SlideFormat.SF_JPEG_XR ||
                         cmd.InputFormat == SlideFormat.SF_JP2 ||
                         cmd.InputFormat == SlideFormat.SF_JP2T ||
                         cmd.InputFormat == SlideFormat.SF_TIFF_SIMPLE ||
                         cmd.InputFormat == SlideFormat.SF_TIFF)
                {
                    cmd.InputFormat = SlideFormat.SF_JPG;
                }

                if (cmd.OutputType == FileType.FT_LOCAL)
                {
                    if (cmd.OutputFolder == String.Empty)
                    {
                        return new Tuple<bool, int>(false, 0);
                    }
                    // Non-MRXS local output keeps the input file name with its extension, e.g.
                    // input 'C:\in\a.svs' with folder 'D:\out' gives 'D:\out\a.svs'; only DICOM
                    // input gets the annotation suffix, and no drive-root handling is applied
                    // here.
                    cmd.OutputFile = Path.Combine(cmd.OutputFolder, Path.GetFileName(cmd.InputSlide.path));
                    if (cmd.InputFormat == SlideFormat.SF_DICOM
                        && cmd.InputSlide.annotationdata != null
                        && cmd.InputSlide.annotationdata.annotationname != null
                        && cmd.InputSlide.annotationdata.annotationname != String.Empty)
                        cmd.OutputFile = cmd.OutputFile + " - " + cmd.InputSlide.annotationdata.annotationname;

                    // add timeseries postfix to output filenames of time series images (in OME hyperstacks)
                    if (cmd.InputFormat == SlideFormat.SF_OME_TIFF && !bSlideIsDirectory)
                        cmd.OutputFile = ResourceLocalizer.GetString(XliffEnums.RESOURCES.labelTimeSeriesPostfix, cmd.OutputFile, cmd.InputSlide.time_series_index);
                }
                else if (cmd.OutputType == FileType.FT_CC_SERVER && cmd.OutputFormat == SlideFormat.SF_HL7)
                {
                    // Server output for non-MRXS input requires MRXS output and follows the same
                    // two folder modes as above, naming the file after the input file.
                    if (cmd.OutputConnection == null || cmd.OutputServerFolder == null)
                    {
                        return new Tuple<bool, int>(false, 0);
                    }

                    if (cmd.OutputServerFolderType == ServerFolderType.SFT_CCFOLDER)
                    {
                        if (cmd.OutputServerFolder.id == null)
                        {
                            return new Tuple<bool, int>(false, 0);
                        }

                        int iWarning;
                        FolderData fold = ServerSlideHandling.GetDefaultFolder(cmd.OutputConnection.server, cmd.OutputConnection.secure, cmd.OutputConnection.utilization,
                                          cmd.OutputConnection.username, cmd.OutputConnection.password, cmd.OutputServerFolder.id, cmd.OutputServerFolder.sessionid, out iWarning);
                        if (fold == null)
                        {
                            return new Tuple<bool, int>(false, iWarning);
                        }

                        cmd.OutputServerFolder = fold;
                        cmd.OutputFolder = cmd.OutputServerFolder.path;

                        cmd.OutputFile = cmd.OutputServerFolder.path + "/" + Path.GetFileName(cmd.InputSlide.path);
                        if (cmd.InputFormat == SlideFormat.SF_DICOM
                            && cmd.InputSlide.annotationdata != null
                            && cmd.InputSlide.annotationdata.annotationname != null
                            && cmd.InputSlide.annotationdata.annotationname != String.Empty)
                            cmd.OutputFile = cmd.OutputFile + " - " + cmd.InputSlide.annotationdata.annotationname;
                    }
                    else
                    {
                        int iWarning;
                        FolderData fold = ServerSlideHandling.GetDefaultFolder(cmd.OutputConnection.server, cmd.OutputConnection.secure, cmd.OutputConnection.utilization,
                                              cmd.OutputConnection.username, cmd.OutputConnection.password, "ROOTFOLDERGUID", cmd.OutputServerFolder.sessionid, out iWarning);
                        if (fold == null)
                        {
                            return new Tuple<bool, int>(false, iWarning);
                        }

                        cmd.OutputServerFolder = fold;
                        cmd.OutputFolder = cmd.OutputServerFolder.path;
                        cmd.OutputFile = cmd.OutputServerFolder.serverpath + " [" + ResourceLocalizer
                                             .GetString(XliffEnums.RESOURCES
                                                 .labelPropertyBarcodeAutoPlacement) + "]";
                    }
                }
            }

            return new Tuple<bool, int>(true, 0);
        }

        /// <summary>
        /// Splits 'protocol:command?k1=v1&amp;k2=v2' into parts. Example:
        /// 'mcnv:SendSlide?HUBIP=h&amp;sid=5' gives protocol 'mcnv', command 'SendSlide' and pairs
        /// (HUBIP, h) and (sid, 5). Returns false when the remainder holds more than one '?' or a
        /// parameter lacks exactly one '=', so a trailing '&amp;' or a value containing '=' rejects
        /// the link. Values are not URL-decoded here.
        /// </summary>
        private static bool ParseLink(String strLink, bool bTrimSpaces, out string ostrProtocol, out string ostrCommand, out List<Tuple<string, string>> olistKeyValuePairs)
        {
            ostrProtocol        = String.Empty;
            ostrCommand         = String.Empty;
            olistKeyValuePairs  = new List<Tuple<string, string>>();

            // Protocol separation
            string[]    strSplits       = strLink.Split(new[] { ':' }, 2);
            if (strSplits.Length > 2)
            {
                return false;
            }
            ostrProtocol                = (bTrimSpaces == true) ? strSplits[0].Trim() : strSplits[0];

            // Command separation
            strSplits                   = strSplits[1].Split('?');
            if (strSplits.Length > 2)
            {
                return false;
            }
            ostrCommand                 = (bTrimSpaces == true) ? strSplits[0].Trim() : strSplits[0];

            // Parameter separation
            strSplits                       = strSplits[1].Split('&');
            foreach (string strParameter in strSplits)
            {
                string[] strKeyValue        = strParameter.Split('=');
                if (strKeyValue.Length != 2)
                {
                    return false;
                }

                olistKeyValuePairs.Add(new Tuple<string, string>((bTrimSpaces == true) ? strKeyValue[0].Trim() : strKeyValue[0],
                                                                 (bTrimSpaces == true) ? strKeyValue[1].Trim() : strKeyValue[1]));
            }

            return true;
        }

        /// <summary>
        /// Example: ('pacs', 104, 'LOCAL', 'REMOTE') gives 'pacs: 104 [&lt;local label&gt; LOCAL,
        /// &lt;remote label&gt; REMOTE]', with both labels localized.
        /// </summary>
        public static string GenerateCStoreDisplayName(string strServerName, int iPort, string strLocalAETitle, string strRemoteAETitle)
        {
            return strServerName + @": " + iPort.ToString() + @" [" + ResourceLocalizer.GetString(XliffEnums.RESOURCES.labelDicomCStoreLocalAETitle) + @" " + strLocalAETitle + @", " + ResourceLocalizer.GetString(XliffEnums.RESOURCES.labelDicomCStoreRemoteAETitle) + @" " + strRemoteAETitle + @"]";
        }

        /// <summary>
        /// Example: ('endpoint', 'u1') gives 'endpoint [&lt;user label&gt; u1]', with the label
        /// localized.
        /// </summary>
        public static string GenerateStowRSDisplayName(string strServerURL, string strUserName)
        {
            return strServerURL + @" [" + ResourceLocalizer.GetString(XliffEnums.RESOURCES.labelDicomSTOWRSUserName) + @" " + strUserName + @"]";
        }

        /// <summary>
        /// Display text for a server slide or folder that has not been looked up: the scheme prefix
        /// chosen by bSecureConnection, then the server name and the id in brackets, e.g. 'srv' and
        /// '7' give 'srv [7]' behind that prefix.
        /// </summary>
        public static string GenerateUnresolvedServerDisplayPath(bool bSecureConnection, string strServerName, string strSlideID)
        {
            return (bSecureConnection == true ? "https://" : "http://") + strServerName + @" [" + strSlideID + @"]";
        }
    }
}
