/*
 * Shows HTML help pages in an embedded browser and runs a full-text search over help files on a
 * background worker. The search box raises a search event. Its handler reads the options and
 * passes them to StartSearch, which stores them in the Last_ fields and starts or restarts the
 * worker. The worker collects files from up to three folders, scans each one through
 * SearchTheFile, reports progress and returns SearchResult entries. The completion handler fills
 * the result list, and choosing an entry navigates the browser to its file, or to a
 * language-specific welcome page when that file is missing.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Threading;
using VDT.ApplicationFramework;
using ZenririxDiagnosticThemes;
using System.Diagnostics.CodeAnalysis;
using VDT.DiagnosticLayer.Defines;
using VDT.DiagnosticLayer.EventINIFile;
using VDT.BasicApplicationLayer.IO;
using VDT.BasicApplicationLayer.Settings;

namespace CallaRel.Pages
{
    /// <summary>
    /// Interaction logic for VDTHelp.xaml
    /// </summary>
    public partial class VDTHelp : VDTPage
    {
        /// <summary>
        /// Pattern list that GetFiles splits on '|'; each part is passed to Directory.GetFiles in a
        /// separate call.
        /// </summary>
        private string FileNameFilter = "*.htm|*.html";
        /// <summary>
        /// One browser instance is reused for every help page; the frame is pointed back at it
        /// whenever it has shown something else, such as the info page.
        /// </summary>
        private VDTBrowser theHelpBrowser;
        private BackgroundWorker SearchWorker;
        /// <summary>
        /// The Last_ fields hold the criteria of the run most recently started. StartSearch
        /// compares new input against them to decide whether a busy worker must be restarted, and
        /// DoWork and SearchTheFile read them on the worker thread instead of taking parameters.
        /// </summary>
        private string Last_SearchText;
        private bool Last_AndSearch;
        private bool Last_ExactWording;
        private bool Last_SearchInProgHelp;
        private bool Last_SearchInEventHelp;
        private bool Last_SearchInDatasetDescription;
        /// <summary>
        /// Created on first use in get_Fehlerort and kept for later lookups.
        /// </summary>
        private EventINIManager objEventInIManager;
        /// <summary>
        /// Title reported for a match when no title tag was read before the search stopped reading
        /// the file.
        /// </summary>
        private string UnknownPageTitle = "Unknown";
        /// <summary>
        /// Text of the placeholder entry shown when a search yields nothing; GetMessageTexts
        /// replaces it with the localized string on load.
        /// </summary>
        private string NothingFounded = "No matches";


        /// <summary>
        /// Konstruktor von VDTHelp
        /// </summary>
        public VDTHelp()
        {
            InitializeComponent();

            theHelpBrowser = new VDTBrowser();

            // The frame shows the browser from construction on, but the start page is only loaded
            // when the page raises Loaded.
            HelpFrame.Navigate(theHelpBrowser);
            
        }

        /// <summary>
        /// Eventhandler wenn die Aktuelle Seite geladen wird.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void VDTPage_Loaded(object sender, RoutedEventArgs e)
        {
            // Loads the localized text first, so any later placeholder entry uses it.
            GetMessageTexts();
            string strURL = objGlobalDPLink.HelpLink;

            // Loads the configured help link, then re-points the frame at the browser in case it
            // shows another page.
            theHelpBrowser.Navigate(strURL);
            HelpFrame.Navigate(theHelpBrowser);

            // The result panel starts collapsed; the completion handler opens it after each
            // search.
            ExpanderMode(false);

            // Event from Childelement
            TheSearchBox.OnSearch += TheSearchBox_OnSearch;
        }

        /// <summary>
        /// Reloads the configured help link in the browser without changing what the frame
        /// currently shows.
        /// </summary>
        public void NavigateToActHelp()
        {
            string strURL = objGlobalDPLink.HelpLink;
            theHelpBrowser.Navigate(strURL);
        }

        private void GetMessageTexts()
        {
            // Looks up message texts in the localization assembly by resource name and key.
            System.Resources.ResourceManager resManager = new System.Resources.ResourceManager("VDT.Localization.Resources.Messages", typeof(VDT.Localization.Resources.Messages).Assembly);

            //laden der Resource Strings
            NothingFounded = resManager.GetString("Search_NoResults");
        }

        /// <summary>
        /// Eventhandler, der aufgerufen wird, wenn der InfoButton gedrückt wird
        /// zeigt die Infoseite an
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void InfoButton_Click(object sender, RoutedEventArgs e)
        {
            VDTInfo objInfo = new VDTInfo();

            HelpFrame.Navigate(objInfo);
        }

        /// <summary>
        /// Eventhandler, der aufgerufen wird wenn der HelpButton gedrückt wird.
        /// zeigt die Hilfeseite an
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void HelpButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Base folder of the installed resources, used only when the help link does not
                // name an existing file.
                string strPathToDocFolder = objAppInfo.ProgramFilesPathFixResources;

                string strURL = objGlobalDPLink.HelpLink;
              
                //if not exists, navigate style to the actual welcome page
                if (!System.IO.File.Exists(strURL))
                {
                    // The help language picks the DE or EN welcome page; every language other than
                    // German gets the English one.
                    if (VDT.BasicApplicationLayer.Settings.Settings.Instance.AllSettings.ApplicationSets.ActualHelpDescLanguage == VDT.BasicApplicationLayer.LanguageCodesHelpDesc.German)
                    {
                        strPathToDocFolder = System.IO.Path.Combine(strPathToDocFolder, "Zenririx ALADIN 6\\Resources\\Desc\\ProgHelp\\DE\\Welcome.html");
                    }
                    else
                    {
                        strPathToDocFolder = System.IO.Path.Combine(strPathToDocFolder, "Zenririx ALADIN 6\\Resources\\Desc\\ProgHelp\\EN\\Welcome.html");
                    }
                }
                else
                {
                    // An existing help file is shown as is, and the folder path computed above is
                    // discarded.
                    strPathToDocFolder = strURL;
                }

                theHelpBrowser.Navigate(strPathToDocFolder);
                HelpFrame.Navigate(theHelpBrowser);
            }
            catch (Exception objec)
            {
                // Failures are logged and leave the current page shown.
                objLogger.Log(objec);
            }

        }

        /// <summary>
        /// Einaugsansicht / Rausaugsansicht
        /// </summary>
        /// <param name="value"></param>
        private void ExpanderMode(bool value)
        {
            try
            {
                // Expands or collapses the panel that holds the search result list.
                this.TheExpander.IsExpanded = value;
            }
            catch (Exception objec)
            {
                objLogger.Log(objec);
            }
        }

        /// <summary>
        /// Eventhandler, empfängt das On_Search-Event von dem Child-Element der Suchleiste.
        /// Es holt die Such-Optionen und startet den Suchlauf.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TheSearchBox_OnSearch(object sender, RoutedEventArgs e)
        {
            // The same control is used as a TextBox for its text and as a SearchTextBox for its
            // options object, which carries the source and matching flags.
            string _SearchText = ((TextBox)(TheSearchBox)).Text;

            bool _AndSearch = ((SearchTextBox)TheSearchBox).SearchOptions.Option_SearchAnd;
            bool _SearchInProgHelp = ((SearchTextBox)TheSearchBox).SearchOptions.Option_SourceProgHelp;
            bool _SearchInEventHelp = ((SearchTextBox)TheSearchBox).SearchOptions.Option_SourceEventHelp;
            bool _SearchInDatasetDescription = ((SearchTextBox)TheSearchBox).SearchOptions.Option_SourceDatasetDesc;
            bool _SearchExactWording = ((SearchTextBox)TheSearchBox).SearchOptions.Option_SearchExactWording;

            // Popup ausblenden
           TheSearchBox.HidePopup();
           
           // durch Setzen des Fokus wird das OnTextChanged-Event des Textboxes ausgelöst
           HelpButton.Focus();

            // aktuelle Hilfeseite soll den Fokus bekommen, damit die Tastatursteuerung geht zb scrollen.
           theHelpBrowser.Focus();
           
           // Trimming keeps leading and trailing spaces out of the term split and out of
           // StartSearch's comparison with the previous search.
           StartSearch(_SearchText.Trim(), _AndSearch, _SearchInProgHelp, _SearchInEventHelp, _SearchInDatasetDescription, _SearchExactWording);
        }
    
        /// <summary>
        /// Vorbereiten des Suchlaufs.
        /// Holt sich die aktuellen Such-Optionen.
        /// Startet den Backgroundworker, falls der noch nicht läuft.
        /// Stoppt den Backgroundworker, bekommt er andere Suchkriterien.
        /// </summary>
        /// <param name="_SearchText"></param>
        /// <param name="_AndSearch"></param>
        /// <param name="_SearchInProgHelp"></param>
        /// <param name="_SearchInEventHelp"></param>
        /// <param name="_SearchInDatasetDescription"></param>
        /// <param name="_SearchExactWording"></param>
        private void StartSearch(string _SearchText,
                                   bool _AndSearch,
                                   bool _SearchInProgHelp,
                                   bool _SearchInEventHelp,
                                   bool _SearchInDatasetDescription,
                                   bool _SearchExactWording)
        {
            try
            {
                // The worker is created lazily and kept between searches; the catch below resets
                // it to null, so the next search builds a fresh one.
                if (SearchWorker == null)
                {
                    SearchWorker = new BackgroundWorker();

                    SearchWorker.WorkerSupportsCancellation = true;
                    SearchWorker.WorkerReportsProgress = true;

                    SearchWorker.DoWork += SearchWorker_DoWork;
                    SearchWorker.ProgressChanged += SearchWorker_ProgressChanged;
                    SearchWorker.RunWorkerCompleted += SearchWorker_RunWorkerCompleted;
                }

                bool StartJob = false;

                // Three cases: idle worker, start directly; busy with identical criteria, ignore
                // the request and let the current run continue; busy with different criteria,
                // cancel, wait for it to stop, then start.
                if (SearchWorker.IsBusy)
                {
                    if (Last_SearchText != _SearchText ||
                        Last_AndSearch != _AndSearch ||
                        Last_SearchInProgHelp != _SearchInProgHelp ||
                        Last_SearchInEventHelp != _SearchInEventHelp ||
                        Last_SearchInDatasetDescription != _SearchInDatasetDescription ||
                        Last_ExactWording != _SearchExactWording)
                    {
                        // anderes Suchwort 
                        SearchWorker.CancelAsync();
                        bool IsFinished = false;
                        // Clears the progress bar before waiting, so the cancelled run's progress
                        // is not left showing.
                        this.TheSearchBox.SetProgress(0);
                        // Blocks this handler until the worker stops, pumping messages between
                        // checks every 600 ms so the window keeps responding. CancelAsync only
                        // sets a flag that DoWork checks between steps, so the wait lasts until
                        // the current step or file finishes.
                        do
                        {
                            IsFinished = !SearchWorker.IsBusy;
                            System.Windows.Forms.Application.DoEvents();
                            System.Threading.Thread.Sleep(600);
                        } while (!IsFinished);

                        StartJob = true;
                    }
                }
                else
                {
                    StartJob = true;
                }

                // Empty text never starts a run; if it arrives while a different search is busy,
                // that search is cancelled and nothing replaces it.
                if (StartJob && _SearchText != string.Empty)
                {
                    // The criteria are stored before RunWorkerAsync because the worker reads them
                    // from these fields rather than from an argument.
                    Last_SearchText = _SearchText;
                    Last_AndSearch = _AndSearch;
                    Last_SearchInProgHelp = _SearchInProgHelp;
                    Last_SearchInEventHelp = _SearchInEventHelp;
                    Last_SearchInDatasetDescription = _SearchInDatasetDescription;
                    Last_ExactWording = _SearchExactWording;
                    SearchWorker.RunWorkerAsync();
                }
            }
            catch (Exception ex)
            {
                objLogger.Log(ex);
                // Dropping the worker means the next search creates and wires up a new one.
                SearchWorker = null;
            }
        }

        /// <summary>
        /// Wenn der Suchlauf fertig ist, werden die Ergebnisse (Result) in die Listbox geladen
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void SearchWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                TheSearchBox.SetProgress(0);
                // Old results are removed before the new ones or the placeholder are added.
                SearchResultsListBox.Items.Clear();

 
            // Result is null when DoWork failed or returned early after a cancellation. DoWork
            // never sets e.Cancel, so a cancelled run completes normally and reading Result does
            // not throw.
            List<SearchResult> objList = e.Result as List<SearchResult>;

            if (objList != null && objList.Count > 0)
            {

                foreach (SearchResult sr in objList)
                {
                    SearchResultsListBox.Items.Add(sr);
                }
            }
            else
            {
                // Placeholder entry with an empty URL; selecting it makes NavigateToSelection fall
                // back to the welcome page, because File.Exists is false for an empty path.
                SearchResult sr = new SearchResult();
                sr.Title = NothingFounded;
                sr.URL = "";
                SearchResultsListBox.Items.Add(sr);
            }


            // Opens the result panel even when only the placeholder is shown.
            TheExpander.IsExpanded = true;
        }
            catch (Exception ex)
            {
                objLogger.Log(ex);
            }
        }

        /// <summary>
        /// Aktualisieren des Fortschrittsanzeigers
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void SearchWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Runs on the UI thread, so the search box can be updated directly.
            TheSearchBox.SetProgress(e.ProgressPercentage);
        }

        /// <summary>
        /// Suchlauf
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void SearchWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {


                List<SearchResult> searchResultList = new List<SearchResult>();

                // The worker is taken from the sender so that cancellation can be checked and
                // progress reported.
                BackgroundWorker objWorker = sender as BackgroundWorker;

                // Progress 3 marks that the run has started and 5 marks that file collection is
                // done; per-file progress below never goes below 5, so the bar does not move
                // backwards.
                if (objWorker.CancellationPending)
                {
                    return;
                }
                else
                {
                    objWorker.ReportProgress(3);
                }

                // File paths from all selected sources, in order: program help, event help,
                // dataset descriptions.
                List<string> SearchList = new List<string>();

                // Produkt-Hilfe
                string FolderPath;
                if (Last_SearchInProgHelp == true)
                {
                    try
                    {
                        FolderPath = objAppInfo.ProgramFilesPathFixResources;
                     
                        if (VDT.BasicApplicationLayer.Settings.Settings.Instance.AllSettings.ApplicationSets.ActualHelpDescLanguage == VDT.BasicApplicationLayer.LanguageCodesHelpDesc.German)
                        {
                            FolderPath = System.IO.Path.Combine(FolderPath, "Zenririx ALADIN 6\\Resources\\Desc\\ProgHelp\\DE");
                        }
                        else
                        {
                            FolderPath = System.IO.Path.Combine(FolderPath, "Zenririx ALADIN 6\\Resources\\Desc\\ProgHelp\\EN");
                        }

                        // Only this source checks that its folder exists; for the other two, a
                        // missing folder makes Directory.GetFiles throw, and the inner catch logs
                        // it before the next source is tried.
                        if (System.IO.Directory.Exists(FolderPath))
                        {
                            // GetFiles appends to SearchList in place and returns that same list.
                            SearchList = GetFiles(FolderPath, this.FileNameFilter, SearchList, null);
                        }
                    }
                    catch (Exception objec)
                    {
                        objLogger.Log(objec);
                    }
                }

                if (objWorker.CancellationPending)
                {
                    return;
                }

                // Event-Hilfe
                if (Last_SearchInEventHelp == true)
                {
                    try
                    {
                        string FolderPathEvent = FileNameMapping.Instance.PathDIWATroubleShooting;

                        // Passing null gets a new list here, because this source is filtered
                        // before being merged.
                        List<string> liqlEvents = GetFiles(FolderPathEvent, this.FileNameFilter, null, null);

                        if (liqlEvents != null)
                        {
                            foreach (string value in liqlEvents)
                            {
                                if (objWorker.CancellationPending)
                                {
                                    return;
                                }
                                // Event help files are kept by a language marker anywhere in the
                                // full path: '_de' for German, '_en' otherwise; files with neither
                                // marker are skipped.
                                if (VDT.BasicApplicationLayer.Settings.Settings.Instance.AllSettings.ApplicationSets.ActualHelpDescLanguage == VDT.BasicApplicationLayer.LanguageCodesHelpDesc.German)
                                {
                                    if (value.Contains("_de"))
                                    {
                                        SearchList.Add(value);
                                    }
                                }
                                else
                                {
                                    if (value.Contains("_en"))
                                    {
                                        SearchList.Add(value);
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception objec)
                    {
                        objLogger.Log(objec);
                    }
                }

                if (objWorker.CancellationPending)
                {
                    return;
                }

                // Dataset-Hilfe
                if (Last_SearchInDatasetDescription == true)
                {
                    try
                    {
                        
                        FolderPath = objAppInfo.ProgramFilesPathFixResources;

                        FolderPath = System.IO.Path.Combine(FolderPath, "Zenririx ALADIN 6\\Resources\\Desc\\DS");

                        // Appends dataset description files to the list from the earlier sources.
                        SearchList = GetFiles(FolderPath, this.FileNameFilter, SearchList, null);
                    }
                    catch (Exception objec)
                    {
                        objLogger.Log(objec);
                    }
                }

                if (objWorker.CancellationPending)
                {
                    return;
                }
                else
                {
                    objWorker.ReportProgress(5);
                }
                // Suchdurchlauf

                if (SearchList != null && SearchList.Count > 0)
                {

                    // Doubles keep the division below fractional rather than truncating to an
                    // integer.
                    double dFileCount = SearchList.Count;
                    double dCurrentFile = 0;
                    int ProgressValue = 5;

                    // Terms are the text split on single spaces, then lowercased so they can be
                    // compared with the lowercased lines in SearchTheFile.
                    string[] arrSearchNames = new string[Last_SearchText.Split(' ').Length];

                    arrSearchNames = Last_SearchText.Split(' ');

                    for (int i = 0; i < arrSearchNames.Length; i++)
                    {
                        arrSearchNames[i] = arrSearchNames[i].ToLower().Trim();
                    }

                    foreach (string URL in SearchList)
                    {
                        // Checking before each file limits how long StartSearch waits after a
                        // cancel to roughly one file scan.
                        if (objWorker.CancellationPending)
                        {
                            return;
                        }

                        // An empty string means the file did not match; otherwise it is the title
                        // to display.
                        string strResult = this.SearchTheFile(arrSearchNames, URL);
                        if (strResult != "")
                        {
                            SearchResult sr = new SearchResult();
                            sr.URL = URL;
                            sr.Title = strResult;
                            // A path can appear twice in SearchList, because a pattern with a
                            // three-letter extension such as *.htm also returns .html files in
                            // Directory.GetFiles; results are therefore deduplicated by URL.
                            if (searchResultList != null && searchResultList.FindIndex(item => item.URL == URL) < 0)
                            {
                                searchResultList.Add(sr);
                            }
                        }

                        // Progress uses the index before it is incremented. With 4 files, 100/4 =
                        // 25 gives 0, 25, 50 and 75; the first is raised to 5, so the last report
                        // of a run stays below 100.
                        ProgressValue = (int)(dCurrentFile * (100 / dFileCount));

                        if (ProgressValue < 5)
                        {
                            ProgressValue = 5;
                        }

                        if (ProgressValue > 100)
                        {
                            ProgressValue = 100;
                        }

                        objWorker.ReportProgress(ProgressValue);

                           

                        dCurrentFile += 1;
                    }

                }
                // On a normal finish, Result is the list of hits, which may be empty.
                e.Result = searchResultList;
            }
            catch(Exception objec)
            {
                objLogger.Log(objec);
                // A failed run yields null, which the completion handler shows as the placeholder.
                e.Result = null;
            }
        }

        /// <summary>
        /// Holt sich eine Liste mit kompletten Dateinamen.
        /// (kann auf sich selbst zurückgreifen -> rekursiv, geht dann durch alle Unterverzeichnisse)
        /// </summary>
        /// <param name="path"></param>
        /// <param name="searchpattern"></param>
        /// <returns></returns>
        private List<string> GetFiles(string path, string searchpattern, List<string> OriginList, List<string> SpecialPatterns)
        {
            List<string> FoundedList;

            // With OriginList given, files are appended to it and that same list is returned, so
            // the caller sees the additions either way; otherwise a new list is created.
            if (OriginList != null)
            {
                FoundedList = OriginList;
            }
            else
            {
                FoundedList = new List<string>();
            }

                // Each '|'-separated pattern is queried separately, and only the top level of path
                // is listed, not its subfolders. A null or empty pattern lists every file.
                if (searchpattern != null && searchpattern != String.Empty)
                {
                    string[] filters = searchpattern.Split('|');
                    List<string> liqlFiles = new List<string>();

                    foreach (string filter in filters)
                    {
                        FoundedList.AddRange(System.IO.Directory.GetFiles(path, filter));
                    }
                }
                else
                {
                    FoundedList.AddRange(System.IO.Directory.GetFiles(path));
                }


                // Optional filter that keeps only paths containing one of the special strings;
                // every call in this class passes null, so it is not applied here.
                if (SpecialPatterns != null && SpecialPatterns.Count > 0)
                {
                    List<string> liqlSpecialsFound = new List<string>();

                    foreach (string value in FoundedList)
                    {
                        foreach (string value2 in SpecialPatterns)
                        {
                            if (value.Contains(value2))
                            {
                                liqlSpecialsFound.Add(value);
                            }
                        }

                     }
                    // The filtered result is a new list, so with a filter the caller's OriginList
                    // keeps the unfiltered additions.
                    FoundedList = liqlSpecialsFound;
                }


                return FoundedList;
        }

        /// <summary>
        /// Sucht die übergebenen Suchbegriffe in der angegeben Datei
        /// wenn sie gefunden werden, dann wird der Titel zurückgegeben
        /// </summary>
        /// <param name="Searchnames"></param>
        /// <param name="file"></param>
        /// <returns></returns>
        private string SearchTheFile(string[] Searchnames, string file)
        {
            try
            {
                string sLine = "";
                string sLowerLine = "";
                // Stays at the default when no title tag is read before reading stops.
                String sTitle = UnknownPageTitle;
                bool[] blnfounded;
                bool blnFoundedLine = false;

                // One flag per term, used in AND mode to check that every term appeared somewhere
                // in the file.
                blnfounded = new bool[Searchnames.Length];


                for (int i = 0; i < Searchnames.Length; i++)
                {
                    blnfounded[i] = false;
                }
                // Reads the file as UTF-8 regardless of any charset declared in the HTML.
                using (System.IO.StreamReader objStreamReader = new System.IO.StreamReader(file, System.Text.Encoding.UTF8))
                {

                    while ((sLine = objStreamReader.ReadLine()) != null)
                    {
                        sLine = sLine.Trim();
                        // Terms are matched against the lowercased copy, while title detection
                        // uses the original line, so only a lowercase <title> tag is recognized.
                        sLowerLine = sLine.ToLower();



                        // findet man einen Titel, dann wird er zwischengespeichert für spätere Ausgaben
                        if (sLine.IndexOf("<title>") > -1)
                        {
                            // The title starts 7 characters after the tag, the length of
                            // '<title>'. If the closing tag is on the same line, the text is cut
                            // there and trimmed, and an empty result falls back to the file name
                            // without extension; otherwise the rest of the line is kept.
                            sTitle = sLine.Substring(sLine.IndexOf("<title>") + 7);
                            if (sTitle.IndexOf("</title>") >= 0)
                            {
                                sTitle = sTitle.Substring(0, sTitle.IndexOf("</title>"));
                                sTitle = sTitle.Trim();
                                if (sTitle == String.Empty) 
                                {
                                    sTitle = System.IO.Path.GetFileNameWithoutExtension(file);
                                }
                            }
                        }

                        for (int i = 0; i < Searchnames.Length; i++)
                        {
                            if (!Last_ExactWording)
                            {
                                // Plain substring match: the term 'set' also matches inside
                                // 'dataset'.
                                if (sLowerLine.IndexOf(Searchnames[i]) > -1)
                                {
                                        blnfounded[i] = true;
                                        blnFoundedLine = true;
                                }
                            }
                            else
                            {
                                // Exact mode needs a delimiter on both sides: a space or '>'
                                // before, and a space, '<', '.' or ',' after. For example, 'motor'
                                // matches 'the motor, runs' through ' motor,' and '<b>motor</b>'
                                // through '>motor<', but not 'motors'. Because the line is
                                // trimmed, a term at its very start only matches after a '>'.
                                if (sLowerLine.IndexOf(" " + Searchnames[i] + " ") > -1 ||
                                    sLowerLine.IndexOf(">" + Searchnames[i] + "<") > -1 ||
                                    sLowerLine.IndexOf(" " + Searchnames[i] + ".") > -1 ||
                                    sLowerLine.IndexOf(" " + Searchnames[i] + ",") > -1 ||
                                    sLowerLine.IndexOf(">" + Searchnames[i] + " ") > -1 ||
                                    sLowerLine.IndexOf(" " + Searchnames[i] + "<") > -1)
                                {
                                        blnfounded[i] = true;
                                        blnFoundedLine = true;
                                }
                            }

                        }

                        // When one term is enough, reading stops at the first matching line, so a
                        // title tag further down is never seen and the default title is used.
                        if (Last_AndSearch == false || Searchnames.Length == 1) // eins reicht!
                        {
                            if (blnFoundedLine)
                            {
                                break;
                            }
                        }

                    }

                }



                if (Last_AndSearch == false || Searchnames.Length == 1) // eins reicht!
                {
                    if (blnFoundedLine)
                    {
                       
                        // falls es ein EventHelp ist, noch den Problempfad dahinterpacken.
                        if (file.IndexOf("EventHelp") > -1)
                        {
                            // Paths containing 'EventHelp' get the fault location text from
                            // get_Fehlerort appended, with an 'Event: ' prefix; an empty lookup
                            // leaves the title unchanged.
                            sLine = this.get_Fehlerort(file).Trim();
                            if (sLine != "")
                            {
                                sTitle = "Event: " + sTitle + " " + sLine;
                            }

                        }
                        return sTitle;
                    }
                    else
                    {
                        return "";
                    }
                }
                else
                {
                    // AND mode: the file matches only if every term was found on some line, not
                    // necessarily all on the same line.
                    blnFoundedLine = true;
                    for (int i = 0; i < Searchnames.Length; i++)
                    {
                        if (blnfounded[i] == false)
                        {
                            blnFoundedLine = false;
                        }
                    }

                    if (blnFoundedLine)
                    {

                            // falls es ein EventHelp ist, noch den Problempfad dahinterpacken.
                        if (file.IndexOf("EventHelp") > -1)
                        {
                            sLine = this.get_Fehlerort(file).Trim();
                            if (sLine != "")
                            {
                                    sTitle = "Event: " + sTitle + " " + sLine;
                            }

                        }
                        return sTitle;
                    }
                    else
                    {
                        return "";
                    }

                }


 
            }
            catch (Exception objec)
            {
                objLogger.Log(objec);
                // An unreadable file counts as no match, so the search continues with the next
                // file.
                return "";
            }
        }

        /// <summary>
        /// Der Fehlerort wird aus der ini zum EventCode geholt.
        /// </summary>
        /// <param name="file">Event-Filename</param>
        /// <returns></returns>
        private string get_Fehlerort(string file)
        {
            try
            {
                string functionReturnValue = "";
                string EventCodeName = System.IO.Path.GetFileNameWithoutExtension(file);

                // The code name is the file name up to the first underscore; a name without an
                // underscore makes Substring throw, and the catch returns an empty string.
                EventCodeName = EventCodeName.Substring(0, EventCodeName.IndexOf("_"));

                if (objEventInIManager == null)
                {
                    objEventInIManager = new EventINIManager();
                }

                //Nur wenn es ein Eventcode ist, dann kommt eine führende 0 im Filename vor. 
                //Die ist notwendig, damit die Eventcodes schöner sortiert werden.
                if (EventCodeName.IndexOf("0") == 0)
                {
                    objEventInIManager.GetEventINIFilename(ProjectTyp.EDTInterface);

                    string strEvent = "";

                        // The first six characters are parsed as hexadecimal. For a name such as
                        // '0012AB_en', the code is '0012AB', read as 0x12AB = 4779. Shorter names
                        // make Substring throw and also yield an empty string.
                        strEvent = EventCodeName.Substring(0, 6);

                        EventINIDesciprtionData objEvent = objEventInIManager.GetEventINIData(Convert.ToInt32(strEvent, 16), ECUHardwareTyp.CPU3, ProjectTyp.EDTInterface);

                       // Joins location, type and hex code with '  -  '; SearchTheFile appends
                       // this text after the page title.
                       functionReturnValue= objEvent.FaultLocation + "  -  " +
                                             objEvent.FaultType + "  -  " +
                                             objEvent.FaultCodeHex;


                }




                // Names not starting with '0' return an empty string, so no location is appended
                // to their title.
                return functionReturnValue;
            }
            catch (Exception objec)
            {
                objLogger.Log(objec);
                return "";
            }

        }

        /// <summary>
        /// Eventhandler falls HTML-Referenz in Suchergebnisliste geändert wird
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SearchResultsList_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Enter opens the selected entry, giving keyboard users the same path as a click.
            if (e.Key == System.Windows.Input.Key.Return)
            {
                NavigateToSelection();
            }
        }


        /// <summary>
        /// Eventhandler falls HTML-Referenz in Suchergebnisliste geändert wird
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SearchResultsList_PreviewMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // The selection changes only after this preview event, so the entry under the mouse is
            // selected here first. Clicks outside any entry do nothing.
            ListBoxItem clickedItem = ItemsControl.ContainerFromElement(SearchResultsListBox, e.OriginalSource as DependencyObject) as ListBoxItem;
            if (clickedItem != null)
            {
                SearchResultsListBox.SelectedItem = clickedItem.Content;
                // Navigates right away, without waiting for the list's own selection change.
                NavigateToSelection();
            }

        }

        private void NavigateToSelection()
        {
            try
            {
                // With nothing selected, the cast yields null and reading URL throws; the catch
                // logs it and no navigation happens.
                SearchResult sr = (SearchResult)SearchResultsListBox.SelectedItem;

                string strURL = sr.URL;

                // Missing files, including the placeholder entry with its empty URL, lead to the
                // welcome page in the current help language.
                if (!System.IO.File.Exists(strURL))
                {
                    string strPathToDocFolder = objAppInfo.ProgramFilesPathFixResources;
                    if (VDT.BasicApplicationLayer.Settings.Settings.Instance.AllSettings.ApplicationSets.ActualHelpDescLanguage == VDT.BasicApplicationLayer.LanguageCodesHelpDesc.German)
                    {
                        strURL = System.IO.Path.Combine(strPathToDocFolder, "Zenririx ALADIN 6\\Resources\\Desc\\ProgHelp\\DE\\Welcome.html");
                    }
                    else
                    {
                        strURL = System.IO.Path.Combine(strPathToDocFolder, "Zenririx ALADIN 6\\Resources\\Desc\\ProgHelp\\EN\\Welcome.html");
                    }
                }
                else
                {
                    strURL = sr.URL;
                }

                theHelpBrowser.Navigate(strURL);
                // Re-points the frame at the browser in case it was showing the info page.
                HelpFrame.Navigate(theHelpBrowser);
            }
            catch (Exception objec)
            {
                objLogger.Log(objec);
            }
        }

     }

    /// <summary>
    /// Data holder for one search hit: the title shown in the list and the file path opened when
    /// the entry is selected; both default to empty strings.
    /// </summary>
    public class SearchResult
    {
        private string strTitle = "";
        private string strURL = "";

        public SearchResult()
        {
        }

        public string Title
        {
            get
            {
                return this.strTitle;
            }
            set
            {
                this.strTitle = value;
            }
        }

        public string URL
        {
            get
            {
                return this.strURL;
            }
            set
            {
                this.strURL = value;
            }
        }

    }

}
