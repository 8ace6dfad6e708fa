/*
 * Chooses at startup, from the first command-line argument, whether to register as the first
 * instance under the Unique key or to run an unregistered instance, then runs the WPF application.
 * OnStartup shows a splash screen and builds the main window in a continuation on the UI thread.
 * SignalExternalCommandLineArgs forwards argument lists to that window, or queues them in the
 * static argsBuffer while the window is still null. The window's Loaded handler closes the splash
 * and replays the queue in arrival order. Exceptions in Main and in SignalExternalCommandLineArgs
 * are logged, not rethrown.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.IO;
using System.Collections.Generic;

using CallaRel.Startup;
using VDT.BasicApplicationLayer.IO.Logging;

namespace CallaRel
{
	/// <summary>
	/// Interaction logic for App.xaml
	/// </summary>
	public partial class App : System.Windows.Application, ISingleInstanceApp
	{
		// Singleton
		private const string Unique = "Uni_ZenririxALADIN";
		// Main Window
		private MainWindow mainWindow = null;

		// args buffer
		static List<IList<string>> argsBuffer = null;

		
		/// <summary>
		/// Application Entry Point.
		/// </summary>
		[System.STAThreadAttribute()]
		public static void Main()
		{
			try 
			{
				// Check if one ALADIN is running and one ECU-File needs openning
				string[] args = Environment.GetCommandLineArgs();
				
				// Element 0 from GetCommandLineArgs is the program path, so Length >= 2 means at
				// least one user argument.
				if ( args != null && args.Length >= 2 ) // Es gibt Startparameter
				{
					string fName = args[1];
					fName = fName.Trim();
					
					// The extension is lower-cased, so "Data.ECU" also matches; an existing .ecu,
					// .alc or .afc file goes straight to registration without the IsFirstInstance
					// check.
					if ( File.Exists(fName) && Path.GetExtension(fName).ToString().ToLower() == ".ecu" )
					{
						CreateRegisteredInstance(Unique);
					}
					else if ( File.Exists(fName) && Path.GetExtension(fName).ToString().ToLower() == ".alc" )
					{
						CreateRegisteredInstance(Unique);
					}
					
					else if ( File.Exists(fName) && Path.GetExtension(fName).ToString().ToLower() == ".afc" )
					{ 
						CreateRegisteredInstance(Unique);
					}
					
					else // set Program to singleton again
					{
						// For any other argument, and with no argument, the IsFirstInstance result
						// picks between registering and an unregistered instance, with Cleanup
						// called first in both cases.
						if( SingleInstance<App>.IsFirstInstance( Unique ) )
						{
							SingleInstance<App>.Cleanup();
							CreateRegisteredInstance(Unique);
						}
						else
						{
							SingleInstance<App>.Cleanup();
							StartNewAppInstance(); 
						}
					} 
				}
				
				else // set Program to singleton again
				{
					if( SingleInstance<App>.IsFirstInstance( Unique ) )
					{
						
						SingleInstance<App>.Cleanup();
						CreateRegisteredInstance(Unique);
					}
					else
					{
						SingleInstance<App>.Cleanup();
						StartNewAppInstance(); 
					}
				} 
			}
			catch (Exception ex)
			{					
				Logger log = new Logger();
				log.Log( ex );
				
			}
		}
		
		private static void CreateRegisteredInstance(string Unique)
		{
			// When this returns false no App is created, and Main ends without showing a window.
			if( SingleInstance<App>.InitializeAsFirstInstance( Unique ) )
			{
				var application = new App();
				application.InitializeComponent();
				application.Run();

				SingleInstance<App>.Cleanup();
			}
		}
		
		private static void StartNewAppInstance()
		{
			var application = new App();
			application.InitializeComponent();
			application.Run();
		}	
		
		protected override void OnStartup(StartupEventArgs e)
		{
			new VDT.BasicApplicationLayer.ApplicationInformation.CApplicationInformation();

			string[] loadingMessages = new []
			{
				"Zenririx Diagnostic Framework ", "Download module ", "Upload module ", "Service module ", "Reporting module "
			};

			var splashScreen = new Startup.SplashScreen();
			splashScreen.Show();
			
			var loadingTask = new Task( () =>
			                           {
										foreach(var message in loadingMessages)
										{
										}
									});

			// FromCurrentSynchronizationContext runs the continuation on the calling UI thread, so
			// MainWindow is created there.
			loadingTask.ContinueWith((t) =>
			                         {
										mainWindow = new MainWindow();
										mainWindow.Loaded += (object sender, RoutedEventArgs args) =>
										{
											splashScreen.Close();
											if( argsBuffer != null && argsBuffer.Count > 0 )
											{
												// The static field is cleared before the replay, so
												// each queued list is passed on once.
												var tmpArgsBuffer = argsBuffer;
												argsBuffer = null;

												foreach( var args_ in tmpArgsBuffer )
												{
													mainWindow.NewCommandLineParameters( args_ );
												}
											}
										};
										this.MainWindow = mainWindow;
										mainWindow.Show();
			}, TaskScheduler.FromCurrentSynchronizationContext());

			loadingTask.Start();
		}
		
		
		public bool SignalExternalCommandLineArgs(IList<string> args)
		{
			try {
				// mainWindow stays null until the continuation runs, so lists arriving during the
				// splash are queued.
				if(mainWindow == null)
				{
					if( argsBuffer == null )
					{
						argsBuffer = new List<IList<string>>();
					}

					argsBuffer.Add( args );
				}
				else
				{
					mainWindow.NewCommandLineParameters( args ); 
					
				}
			} catch (Exception ex) {
				Logger log = new Logger();
				log.Log( ex );
			}

			// True is returned in every case, even after a logged exception.
			return true;
		}
		
	}
	
}
