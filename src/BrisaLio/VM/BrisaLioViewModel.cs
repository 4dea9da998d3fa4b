/*
 * Drives a WPF update screen. The constructor starts a background reachability check and reloads
 * saved values from CustomerData.xml. UserValidationCommand runs UserValidWorker, which rewrites
 * that file, checks that either of two hosts answers a HEAD request, then posts a SOAP request and
 * sorts the programs in the reply into ones with a newer archive and ones already current. When
 * the worker ends with downloads pending and no error, StartNewDownload hands FressProgramList to
 * subscribers. Errors are reported through ErrorString (which also switches TabItemSelected to 5),
 * appended LogText and ErrorEvent, and setters raise PropertyChanged for every computed property
 * that depends on them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using System.Linq;
using WebDownload;
using System.Diagnostics;
using System.Text;
using BrisaLio.Managers;
using BrisaLio.Model;

namespace BrisaLio.VM
{
    public class BrisaLioViewModel : ViewModelBaseClass
    {
        #region Fields
        /// <summary>
        /// Runs once from the constructor and again through InternetCheckCommand. It reports only
        /// by setting IsInternetValid.
        /// </summary>
        private BackgroundWorker IsValidInternetWorker;
        /// <summary>
        /// Started only by UserValidationFunction. Its completion handler decides whether
        /// StartNewDownload is raised.
        /// </summary>
        private BackgroundWorker UserValidWorker;
        private bool _isBusy = false;
        private string _isBusyString = "Feldolgozás folyamatban";
        private List<UpdatedProgram> _fressProgramLista;
        private List<UpdatedProgram> _marFrissprogramok;
        private StackPanel _updateProcessPanel;
        private StackPanel _unZipProcessPanel;
        private int _tabItemSelected;

        private string _cegNev = "";
        private string _adoszam = "";
        /// <summary>
        /// At 0 all four StepSucces indicators are hidden. StepSuccesN becomes visible once this
        /// value reaches N.
        /// </summary>
        private int _stepSucces = 0;

        private string _internetError = "Kapcsolat rendben a https://www.lumenor.example oldallal.";
        /// <summary>
        /// Starts true so that commands guarded by IsInternetValid are enabled before the first
        /// check finishes.
        /// </summary>
        private bool _isInternetValid = true;
        /// <summary>
        /// Default folder. When CustomerData.xml exists, the ProgramPath element replaces it, and a
        /// missing element replaces it with "".
        /// </summary>
        private string _myProgramsPath = @"C:\Lumenor";

        /// <summary>
        /// Set true by UserValidWorker only when FressProgramList has entries. Read by the
        /// completion handler.
        /// </summary>
        private bool _isValidDownload = false;

        private string _webServiceUrl = "http://progreg.lumenor.example/Services/ProgregServices.asmx";
        private string _cloudCheckURL = "http://cloud.lumenor.example";
        private string _webServiceCheckUrl = "http://progreg.lumenor.example";

        private string _szovegFolyam = "";
        private string _errorString = "";
        /// <summary>
        /// Accumulated log text. The LogText setter replaces it, and the SzovegFolyam setter
        /// appends to it.
        /// </summary>
        private string _logText = "";
        private RelayCommandClass _userValidationCM;
        private RelayCommandClass _internetCheck;
        private RelayCommandClass _goFirstPageCM;
        private RelayCommandClass _copyClipBoardCM;

        #endregion
        #region Events
        /// <summary>
        /// Raised from UserValidWorker_RunWorkerCompleted with FressProgramList as its argument.
        /// </summary>
        public event EventHandler<List<UpdatedProgram>> StartNewDownload;
        /// <summary>
        /// Most paths raise this only when a handler is attached. With no handler, errors surface
        /// only through ErrorString and LogText.
        /// </summary>
        public event EventHandler<string> ErrorEvent;
        public event EventHandler<string> MessageBoxEvent;
        #endregion
        #region Ctor
        public BrisaLioViewModel()
        {
            IsValidInternetWorker = new BackgroundWorker();
            IsValidInternetWorker.DoWork += IsValidInternetWorker_DoWork;
            // Starts at once, so the reachability check runs on a pool thread while the rest of
            // the constructor reads the saved file. Its result arrives later through
            // IsInternetValid.
            IsValidInternetWorker.RunWorkerAsync();
            UserValidWorker = new BackgroundWorker();
            UserValidWorker.DoWork += UserValidWorker_DoWork;
            // Only this worker has a completion handler. The internet worker's result is read from
            // IsInternetValid.
            UserValidWorker.RunWorkerCompleted += UserValidWorker_RunWorkerCompleted;

            // The relative path resolves against the process working directory. It is the same
            // file UserValidWorker_DoWork writes.
            if(File.Exists(@"CustomerData.xml"))
            {
                // If the file fails to load or parse, the message goes to SzovegFolyam and so into
                // the log. Values assigned before the failure are kept.
                try
                {
                    XmlDocument customerXML = new XmlDocument();
                    customerXML.Load(@"CustomerData.xml");

                    XmlNode xml_node = customerXML.SelectSingleNode("//CustomerData/Name");
                    // A missing element yields "" rather than keeping the previous value.
                    Cegneve = (xml_node == null)? "":xml_node.InnerText;

                    xml_node = customerXML.SelectSingleNode("//CustomerData/Taxnumb");
                    Adoszam = (xml_node == null) ? "" : xml_node.InnerText;

                    xml_node = customerXML.SelectSingleNode("//CustomerData/ProgramPath");
                    // Without a ProgramPath element, the default folder becomes "", which hides
                    // the path indicator and disables UserValidationCommand.
                    MyProgramPath = (xml_node == null) ? "" : xml_node.InnerText;

                }
                catch (Exception exc) { SzovegFolyam = exc.Message; }
            }
        }
        #endregion
        #region Properties
        public bool IsValidDownload
        {
            get { return _isValidDownload; }
            set { _isValidDownload = value; OnPropertyChanged("IsValidDownload"); }
        }
        public StackPanel UpdateProcessPanel
        {
            get { return _updateProcessPanel; }
            // Raises no PropertyChanged, so a bound view sees a new panel only when it rebinds.
            set { _updateProcessPanel = value; }
        }
        public StackPanel UnZipProcessPanel
        {
            get { return _unZipProcessPanel; }
            set { _unZipProcessPanel = value; }
        }
        public string SzovegFolyam
        {
            get { return _szovegFolyam; }
            set
            {
                _szovegFolyam = value;
                // Appends straight to _logText without a separator. For example, setting "A" and
                // then "B" leaves SzovegFolyam as "B" and the log ending in "AB". Both
                // notifications are raised so log views refresh too.
                _logText += value;
                OnPropertyChanged("SzovegFolyam");
                OnPropertyChanged("LogText");
            }
        }
        public string WebServiceURL
        {
            get { return _webServiceUrl; }
            set {_webServiceUrl = value;}
        }
        public bool IsBusy
        {
            get { return _isBusy; }
            set { _isBusy = value; OnPropertyChanged("IsBusy"); }
        }
        public string IsBusyString
        {
            get { return _isBusyString; }
            set { _isBusyString = value; OnPropertyChanged("IsBusyString"); }
        }
        /// <summary>
        /// Derived from _errorString with no field of its own. Its notification comes from the
        /// ErrorString setter.
        /// </summary>
        public bool IsError
        {
            get
            {
                if (!String.IsNullOrEmpty(_errorString))
                {
                    return true;
                }
                return false;
            }
        }
        public string ErrorString
        {
            get { return _errorString; }
            set 
            { 
                _errorString = value;
                if (!String.IsNullOrEmpty(_errorString))
                {
                    // A non-empty error jumps to tab 5. Clearing the error leaves the selected tab
                    // where it is.
                    TabItemSelected = 5;
                }
                OnPropertyChanged("IsError");
                OnPropertyChanged("ErrorString");
                OnPropertyChanged("TabItemSelected");
            }
        }
        public string LogText
        {
            get { return _logText; }
            set { _logText = value; OnPropertyChanged("LogText"); }
        }
        public Visibility IsCegnevNotEmpty
        {
            get 
            {
                // Hidden unless _cegNev has characters. The empty setter lets two-way bindings
                // write without any effect.
                Visibility tempValue = Visibility.Hidden;
                if (_cegNev != null)
                {
                    tempValue = String.IsNullOrEmpty(_cegNev) ? Visibility.Hidden : Visibility.Visible;
                }
                    
                return tempValue;
            }
            set { }
        }
        public Visibility IsAdoszamNotEmpty
        {
            get 
            {
                Visibility tempValue = Visibility.Hidden;
                if (_adoszam != null)
                {
                    // Dashes and surrounding spaces are ignored. For example, "- -" becomes " ",
                    // trims to "" and is Hidden, while "12-3" is Visible.
                    tempValue = String.IsNullOrEmpty(_adoszam.Replace("-", "").Trim()) ? Visibility.Hidden : Visibility.Visible;
                }
                return tempValue;
            }
            set { }
        }
        public Visibility IsMyProgramPathNotEmpty
        {
            get
            {
                Visibility tempValue = Visibility.Hidden;
                if (_myProgramsPath != null)
                {
                    tempValue = String.IsNullOrEmpty(_myProgramsPath) ? Visibility.Hidden : Visibility.Visible;
                }
                    
                return tempValue;
            }
            set { }
        }
        public string Cegneve
        {
            get { return _cegNev; }
            set
            {
                // Null is stored as "", so callers can call Trim and Replace on the value without
                // null checks.
                _cegNev = (value == null)? "":value;
                OnPropertyChanged("Cegneve");
                OnPropertyChanged("IsCegnevNotEmpty");
            }
        }
        public string Adoszam
        {
            get { return _adoszam; }
            set
            {
                _adoszam = (value == null) ? "" : value;
                OnPropertyChanged("Adoszam");
                OnPropertyChanged("IsAdoszamNotEmpty");
                CanUserValidationFunction();
            }
        }
        /// <summary>
        /// GetCegInfoSzerver resets this to null and creates it only when the reply contains a
        /// ProgramList element. Null therefore means no update candidates.
        /// </summary>
        public List<UpdatedProgram> FressProgramList
        {
            get { return _fressProgramLista; }
            set { _fressProgramLista = value; }
        }
        /// <summary>
        /// Holds programs whose every found copy is already at or above the archive version. Like
        /// FressProgramList, it stays null when nothing qualifies.
        /// </summary>
        public List<UpdatedProgram> MarFrissProgramok
        {
            get { return _marFrissprogramok; }
            set { _marFrissprogramok = value; }
        }
        public string MyProgramPath
        {
            get { return _myProgramsPath; }
            set
            {
                _myProgramsPath = (value == null)?"": value;
                OnPropertyChanged("MyProgramPath");
                OnPropertyChanged("IsMyProgramPathNotEmpty");
            }
        }
        public int StepSucces
        {
            get { return _stepSucces; }
            // Raises all four StepSuccesN notifications because each of them is computed from this
            // one value.
            set { 
                _stepSucces = value; 
                OnPropertyChanged("StepSucces");
                OnPropertyChanged("StepSucces1");
                OnPropertyChanged("StepSucces2");
                OnPropertyChanged("StepSucces3");
                OnPropertyChanged("StepSucces4");
            }
        }
        /// <summary>
        /// For example, StepSucces 2 makes StepSucces1 and StepSucces2 Visible, and StepSucces3 and
        /// StepSucces4 Hidden.
        /// </summary>
        public Visibility StepSucces1
        {
            get
            {
                if (_stepSucces < 1)
                {
                    return Visibility.Hidden;
                }
                return Visibility.Visible;
            }
        }
        public Visibility StepSucces2
        {
            get
            {
                if (_stepSucces < 2)
                {
                    return Visibility.Hidden;
                }
                return Visibility.Visible;
            }
        }
        public Visibility StepSucces3
        {
            get
            {
                if (_stepSucces < 3)
                {
                    return Visibility.Hidden;
                }
                return Visibility.Visible;
            }
        }
        public Visibility StepSucces4
        {
            get
            {
                if (_stepSucces < 4)
                {
                    return Visibility.Hidden;
                }
                return Visibility.Visible;
            }
        }
        public int TabItemSelected
        {
            get { return _tabItemSelected; }
            set { _tabItemSelected = value; OnPropertyChanged("TabItemSelected"); }
        }
        public string InternetError
        {
            get { return _internetError; }
            set { _internetError = value; OnPropertyChanged("InternetError"); OnPropertyChanged("InternetErrorState"); }
        }
        /// <summary>
        /// Both this and InternetCheckBottomVisibility are Visible only while the last reachability
        /// check failed.
        /// </summary>
        public Visibility InternetErrorState
        {
            get
            {
                if (!_isInternetValid)
                {
                    return Visibility.Visible;
                }
                return Visibility.Hidden;
            }
            set {}
        }
        public Visibility InternetCheckBottomVisibility
        {
            get
            {
                if (!_isInternetValid)
                {
                    return Visibility.Visible;
                }
                return Visibility.Hidden;
            }
            set { }
        }
        public bool IsInternetValid 
        {
            get { return _isInternetValid; }
            set
            {
                // Both visibility properties read this flag, so their notifications are raised
                // here as well.
                _isInternetValid = value;
                OnPropertyChanged("IsInternetValid");
                OnPropertyChanged("InternetErrorState");
                OnPropertyChanged("InternetCheckBottomVisibility");
            }
        }
        public string UpdateProgramVersion
        {
            get
            {
                // The version shown is that of the entry assembly, not of this class's assembly.
                return String.Format("Lumenor Programok Frissítése ({0})", Assembly.GetEntryAssembly().GetName().Version.ToString());
            }
        }
        #endregion
        #region Commands

        public RelayCommandClass UserValidationCommand
        {
            // Created on first access and then reused. WPF queries CanUserValidationFunction again
            // whenever CommandManager suggests a requery.
            get { return _userValidationCM ?? (_userValidationCM = new RelayCommandClass(p => { UserValidationFunction(); }, p => { return CanUserValidationFunction(); })); }
        }
        bool CanUserValidationFunction()
        {
            // All five conditions must hold. For example, Adoszam "--" strips to "" and disables
            // the command even when every other condition holds.
            if (!String.IsNullOrEmpty(Cegneve) && !String.IsNullOrEmpty(Adoszam.Replace("-", "").Trim()) && IsInternetValid && !IsError && !String.IsNullOrEmpty(MyProgramPath))
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        void UserValidationFunction()
        {
            // BackgroundWorker throws if RunWorkerAsync is called while it is busy, so repeated
            // clicks during a run do nothing.
            if (!UserValidWorker.IsBusy)
            {
                UserValidWorker.RunWorkerAsync();
            }
        }
        public RelayCommandClass InternetCheckCommand
        {
            get { return _internetCheck ?? (_internetCheck = new RelayCommandClass(p => { InternetCheckFunction(); }, p => { return CanInternetCheckFunction(); })); }
        }
        bool CanInternetCheckFunction()
        {
            // Enabled only while the last check reported no connection.
            return !_isInternetValid;
        }
        void InternetCheckFunction()
        {
            // Also refuses while user validation runs, because that worker performs its own
            // reachability check and also writes IsInternetValid.
            if (!UserValidWorker.IsBusy && !IsValidInternetWorker.IsBusy)
            {
                IsValidInternetWorker.RunWorkerAsync();
            }
        }

        public RelayCommandClass GoFirstPageCommand
        {
            get
            {
                return _goFirstPageCM ?? (_goFirstPageCM = new RelayCommandClass(p => { GoFirstPageFunction(); }));
            }
        }
        private void GoFirstPageFunction()
        {
            TabItemSelected = 0;
        }
        public RelayCommandClass CopyClipBoardCommand
        {
            get { return _copyClipBoardCM ?? (_copyClipBoardCM = new RelayCommandClass(p => { CopyClipBoardFunction(); })); }
        }
        private void CopyClipBoardFunction()
        {
            // Copies the whole accumulated log, then confirms with a message box.
            System.Windows.Clipboard.SetText(LogText);
            MessageBox.Show("Log állomány a vágólapra másolva!", "LogMásolás", MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }
        #endregion

        #region BackGround Workers eventtel
        /// <summary>
        /// Runs on a pool thread, and all state changes go through the property setters from that
        /// thread. The steps are directory check, saving the values, reachability check, server
        /// query, then sorting the result into one of three outcomes.
        /// </summary>
        private void UserValidWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            IsBusyString = "Kapcsolat felülvizsgálata folyik.";
            IsBusy = true;
            try
            {
                // Stops before the file is rewritten when the trimmed path is not an existing
                // directory and ErrorEvent has a handler.
                if (Directory.Exists(MyProgramPath.Trim()) == false && ErrorEvent != null)
                {
                    ErrorEvent(this, String.Format("A megadott könyvtár nem létezik, vagy nem elérhető! \n\r {0}", MyProgramPath.Trim()));
                    IsBusy = false;
                    return;
                }

                // Writes the trimmed values in the same element layout the constructor reads, so
                // the next start restores them.
                XmlDocument cfgXML = new XmlDocument();
                XmlNode xmlDeclaration = cfgXML.CreateXmlDeclaration("1.0", "UTF-8", null);
                cfgXML.AppendChild(xmlDeclaration);
                //gyökérelem létrehozása
                XmlNode root = cfgXML.CreateElement("CustomerData");
                cfgXML.AppendChild(root);
                XmlNode xml_node = cfgXML.CreateElement("Name");
                xml_node.AppendChild(cfgXML.CreateTextNode(Cegneve.Trim()));
                root.AppendChild(xml_node);
                xml_node = cfgXML.CreateElement("Taxnumb");
                xml_node.AppendChild(cfgXML.CreateTextNode(Adoszam.Trim()));
                root.AppendChild(xml_node);
                xml_node = cfgXML.CreateElement("ProgramPath");
                xml_node.AppendChild(cfgXML.CreateTextNode(MyProgramPath.Trim()));
                root.AppendChild(xml_node);
                cfgXML.Save(@"CustomerData.xml");
                cfgXML = null;

                LogText += "-!Folyamat!- Cég adatainak összekészítése megtörtént.\n";
                // Reaching either host counts as online. The second host is probed only when the
                // first fails, because && skips the right side once !UrlIsValid(first) is false.
                if (!UrlIsValid(_cloudCheckURL) && !UrlIsValid(_webServiceCheckUrl))
                {
                    IsInternetValid = false;
                    LogText += "-!HIBA VAN!-Az internet jelenleg nem elérhető.\n";
                    if(ErrorEvent != null)
                    {
                        ErrorEvent(this, "-!HIBA VAN!-Az internet jelenleg nem elérhető.\n");
                    }
                    
                }
                else
                {
                    IsInternetValid = true;
                    InternetError = "Kapcsolat rendben a https://www.lumenor.example oldallal.";
                    IsBusyString = "Vásárló adatainak ellenőrzése...";

                    LogText += "-!Folyamat!- Kapcsolódás a szerverhez.\n";
                    // GetCegInfoSzerver fills FressProgramList and MarFrissProgramok, which decide
                    // between the three branches below.
                    if (GetCegInfoSzerver() == true)
                    {
                        if (FressProgramList != null && FressProgramList.Count > 0)
                        {
                            IsBusy = false;
                            IsBusyString = "Vannak elérhető frissítések.";
                            IsBusy = true;
                            LogText += "-!Folyamat!- " + String.Format("A Cégnek összesen {0} darab programhoz van frissítése mely elérhető.\n", FressProgramList.Count);
                            foreach (var item in FressProgramList)
                            {
                                LogText += "-!Folyamat!- " + String.Format("A {0} program frissítése fog megtörténni.\n",item.ProgramName);
                            }
                            // Setting this to true is what lets the completion handler raise
                            // StartNewDownload.
                            IsValidDownload = true;
                        }
                        else
                        {
                            if (MarFrissProgramok != null && MarFrissProgramok.Count > 0)
                            {
                                IsValidDownload = false;
                                LogText += "-Minden rendben-A programok a legfrissebbek\n";
                                foreach (var item in MarFrissProgramok)
                                {
                                    LogText += "  -" + item.ProgramName + " ["+item.ProgramVerzio+"] \n";
                                }
                                if (MessageBoxEvent != null)
                                {
                                    MessageBoxEvent(this, "A frissítő program úgy látja hogy minden program friss.\n");
                                    // The switch to tab 5 happens only when MessageBoxEvent has a
                                    // handler.
                                    TabItemSelected = 5;
                                }
                            }
                            else
                            {
                                // Reached when the server listed no programs or none of the listed
                                // executables were found under MyProgramPath.
                                IsValidDownload = false;
                                LogText += "-!HIBA VAN!-A Cég adataihoz nincsen beállítva egyetlen frissíthető program sem.\n";
                                if (ErrorEvent != null)
                                {
                                    ErrorEvent(this, "A Cég adataihoz nincsen beállítva egyetlen frissíthető program sem.\n");
                                }
                            }
                            
                        }
                    }
                    else
                    {
                        // Every false return from GetCegInfoSzerver has already logged and raised
                        // ErrorEvent when a handler was attached, so only a summary line is added
                        // here.
                        IsValidDownload = false;
                        LogText += "-!HIBA VAN!-Szerveren a Cég adatok beazonosítása nem sikerült.\n";
                    }
                }
            }
            catch (Exception exc) 
            { 
                // A non-empty ErrorString makes IsError true, which stops the completion handler
                // from starting downloads.
                ErrorString = exc.Message; 
                LogText += exc.Message;
                if (ErrorEvent != null)
                {
                    ErrorEvent(this, "Egyéb hiba volt a log ablakban találhatóak az információk.\n");
                }
            }
            // Reached on every path except the directory early exit, which clears IsBusy itself.
            IsBusy = false;
        }
        private void UserValidWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // The check has to come before ErrorString is cleared below, or an error from this run
            // would not block the download.
            if (IsValidDownload && !IsError)
            {
                if(StartNewDownload != null)
                {
                    StartNewDownload(this, FressProgramList);
                }
            }
            // Clearing the error makes IsError false again, so UserValidationCommand can be
            // enabled for another attempt.
            ErrorString = "";
        }
        private void IsValidInternetWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Uses the same either-host rule as UserValidWorker_DoWork. Any messages come from
            // UrlIsValid itself.
            if (!UrlIsValid(_cloudCheckURL) && !UrlIsValid(_webServiceCheckUrl))
            {
                IsInternetValid = false;
                return;
            }
            IsInternetValid = true;
        }
        #endregion

        /// <summary>
        /// Sends a HEAD request and returns true only for status codes 100 to 399. Codes 500 to 510
        /// set ErrorString, log and raise ErrorEvent. Any other code falls through to false without
        /// a message. Exceptions are handled by kind: a WebException with ProtocolError only raises
        /// ErrorEvent, other WebExceptions and any other exception set ErrorString, log and raise
        /// ErrorEvent.
        /// </summary>
        public bool UrlIsValid(string url)
        {
            // The caller's busy state is restored on every exit. For example, if IsBusy was true
            // inside UserValidWorker it stays true, and if it was false it becomes true during the
            // call and false afterwards.
            bool sorBusy = IsBusy;
            if(sorBusy == false)
            {
                IsBusy = true;
            }
            IsBusyString = "Internet ellenőrzése...";
            // Clears any earlier error. A later non-empty value switches TabItemSelected to 5
            // again.
            ErrorString = "";
            try
            {
                HttpWebRequest request = WebRequest.Create(url) as HttpWebRequest;
                // The timeout is in milliseconds, so each host can hold up the caller for about 50
                // seconds.
                request.Timeout = 50000;
                request.Method = "HEAD";
                HttpWebResponse webResponse = request.GetResponse() as HttpWebResponse;
                int code =(int)webResponse.StatusCode;
                // The response is closed before the range checks, so it is released on every
                // branch.
                webResponse.Close();
                if (code >= 100 && code < 400)
                {
                    IsBusy = sorBusy;
                    return true;
                }
                if (code >= 500 && code <= 510)
                {
                    ErrorString = String.Format("A távoli szerverben belső hiba lépet fel: {0}", url);
                    LogText += "-!HIBA VAN!- "+ String.Format("A távoli szerverben belső hiba lépet fel: {0} \n",url);
                    if (ErrorEvent != null)
                    {
                        ErrorEvent(this, String.Format("A távoli szerverben belső hiba lépet fel: {0} \n", url));
                    }
                    IsBusy = sorBusy;
                    return false;
                }
            }
            catch (WebException ex)
            {
                // ProtocolError means the server answered with an error status. This branch raises
                // ErrorEvent only and leaves ErrorString and LogText untouched.
                if (ex.Status == WebExceptionStatus.ProtocolError)
                {
                    IsBusy = sorBusy;
                    if (ErrorEvent != null)
                    {
                        ErrorEvent(this, String.Format("A távoli szerverben belső hiba lépet fel: {0} \n", "400 errors"));
                    }
                    return false;
                }
                ErrorString = String.Format("Hiba {0} ", ex.Message);
                LogText += "-!HIBA VAN!- " + String.Format("Hiba {0} \n", ex.Message);
                if (ErrorEvent != null)
                {
                    ErrorEvent(this, String.Format("Hiba {0} \n", ex.Message));
                }
            }
            catch(Exception)
            {
                ErrorString = String.Format("Nem érhető el a {0}.",url);
                LogText += "-!HIBA VAN!- " + String.Format("Nem érhető el a {0} \n", url);
                if (ErrorEvent != null)
                {
                    ErrorEvent(this, String.Format("Nem érhető el a {0} \n", url));
                }
            }
            // Reached for codes outside both ranges and after the other exception branches.
            IsBusy = sorBusy;
            return false;
        }
        /// <summary>
        /// Returns true when the reply's Error element is "0", even when no listed program was
        /// found locally, in which case both lists stay null. Returns false on a non-"0" Error, a
        /// missing Error element, or any exception, such as network, XML parse, missing child
        /// element or version parse failures.
        /// </summary>
        public bool GetCegInfoSzerver()
        {
            try
            {
                HttpWebRequest webRequest = CreateWebRequest();
                XmlDocument soapRequestXml = new XmlDocument();
                XmlDocument soapResponseXml = new XmlDocument();
                // Both lists are reset so results from an earlier run never carry into this one.
                FressProgramList = null;
                MarFrissProgramok = null;

                //szervernek küldendő üzenete
                String xmlSource = "<CustomerData>";
                // Escape turns characters such as & and < into entities, so the values cannot
                // break the inner XML. For example, "A&B" becomes "A&amp;B".
                xmlSource += "<Name>" + System.Security.SecurityElement.Escape(Cegneve.Trim()) + "</Name>";
                xmlSource += "<Taxnumb>" + System.Security.SecurityElement.Escape(Adoszam.Trim()) + "</Taxnumb>";
                xmlSource += "</CustomerData>";
                byte[] xmlBytes = System.Text.Encoding.UTF8.GetBytes(xmlSource);

                string soapSource = "<?xml version=\"1.0\" encoding=\"utf-8\"?>";
                soapSource += "<soap:Envelope xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\">";
                soapSource += "<soap:Body>";
                soapSource += "<CustomerCanBeUpdated xmlns=\"http://progreg.lumenor.example/Services\">";
                soapSource += "<CustomerLetter>";
                soapSource += "<Base64XMLFile>";
                // The inner document travels as the base64 of its UTF-8 bytes, so it sits in the
                // envelope as plain text.
                soapSource += Convert.ToBase64String(xmlBytes);
                soapSource += "</Base64XMLFile>";
                soapSource += "</CustomerLetter>";
                soapSource += "</CustomerCanBeUpdated>";
                soapSource += "</soap:Body>";
                soapSource += "</soap:Envelope>";

                LogText += "-!Folyamat!- Web szerviz kérés küldése a szervernek.\n";
                // Parses the assembled envelope. A malformed string throws into the catch below.
                soapRequestXml.LoadXml(soapSource);
                using (Stream stream = webRequest.GetRequestStream())
                {
                    // The request body must be written before GetResponse, which sends the request
                    // and waits for the reply.
                    soapRequestXml.Save(stream);
                    LogText += "-!Folyamat!- Cég adatok mentése hogy a frissítéskor ne keljen ismét megadni.\n";
                }
                LogText += "-!Folyamat!- Web szerviz válaszának elemzése.\n";
                using (WebResponse webResponse = webRequest.GetResponse())
                {
                    LogText += "-!Folyamat!- Web szerviz válaszának átalakítása.\n";
                    using (StreamReader rd = new StreamReader(webResponse.GetResponseStream()))
                    {
                        LogText += "-!Folyamat!- Web szerviz válasza átalakítva.\n";
                        
                        string resultStr = rd.ReadToEnd();
                        // The prefixes s and x exist only for these XPath queries. They match the
                        // reply by namespace URI, whatever prefixes the reply itself uses.
                        XmlNamespaceManager namespaceManager = new XmlNamespaceManager(soapResponseXml.NameTable);
                        namespaceManager.AddNamespace("s", "http://schemas.xmlsoap.org/soap/envelope/");
                        namespaceManager.AddNamespace("x", "http://progreg.lumenor.example/Services");
                        soapResponseXml.LoadXml(resultStr);

                        XmlNode errorNode = soapResponseXml.SelectSingleNode("s:Envelope/s:Body/x:CustomerCanBeUpdatedResponse/x:UpdatedResponse/x:Error", namespaceManager);
                        if (errorNode != null)
                        {
                            LogText += "-!Folyamat!- Web szerviz válasza hibamentes.\n";
                            // "0" means success. Any other value reads the ErrorString element,
                            // and if that element is missing, InnerText throws into the outer
                            // catch.
                            if (errorNode.InnerText != "0")
                            {
                                errorNode = soapResponseXml.SelectSingleNode("s:Envelope/s:Body/x:CustomerCanBeUpdatedResponse/x:UpdatedResponse/x:ErrorString", namespaceManager);
                                SzovegFolyam = errorNode.InnerText;
                                LogText += "- !HIBA VAN!-" + String.Format("Web szerviz válasza az alábbi hibaüzenetet adta vissza ({0}).\n", errorNode.InnerText);
                                if (ErrorEvent != null)
                                {
                                    ErrorEvent(this, "Hiba lépett fel.\n\r" + errorNode.InnerText);
                                }
                                return false;
                            }

                            string nev_server = "";
                            // Matches by the element's qualified name anywhere in the reply, so
                            // unprefixed ProgramList elements are found whatever their namespace.
                            XmlNodeList elemList = soapResponseXml.GetElementsByTagName("ProgramList");
                            LogText += "-!Folyamat!- Frissíthető programok listájának össze állítása.\n";
                            foreach (XmlNode node in elemList)
                            {
                                // Created lazily, so with zero ProgramList elements
                                // FressProgramList stays null.
                                if (FressProgramList == null)
                                {
                                    FressProgramList = new List<UpdatedProgram>();
                                }
                                nev_server = node.SelectSingleNode("x:ProgramExeName", namespaceManager).InnerText;
                                string[] elerhetoMappakProgram; // milyen mappában szerepel az exe

                                // Searches the whole tree under MyProgramPath using the executable
                                // name as the pattern, so several copies can match. A subfolder
                                // that cannot be read throws, which aborts the whole call through
                                // the outer catch.
                                elerhetoMappakProgram = Directory.GetFiles(MyProgramPath, nev_server, SearchOption.AllDirectories);
                                if (elerhetoMappakProgram.Length >= 1)
                                {
                                    UpdatedProgram up = new UpdatedProgram();
                                    up.ProgramName = node.SelectSingleNode("x:ProgramName", namespaceManager).InnerText;
                                    up.ProgramURLPath = node.SelectSingleNode("x:ProgramURLPath", namespaceManager).InnerText;
                                    up.ProgramLeiras = node.SelectSingleNode("x:ProgramLeiras", namespaceManager).InnerText;
                                    up.ProgramExeName = node.SelectSingleNode("x:ProgramExeName", namespaceManager).InnerText;
                                    foreach (var item in elerhetoMappakProgram)
                                    {
                                        ProgramPath pp = new ProgramPath() { FolderPath = Path.GetDirectoryName(item) };
                                        FileVersionInfo myFileVersionInfo = FileVersionInfo.GetVersionInfo(item);

                                        Version url_version = new Version(Path.GetFileName(up.ProgramURLPath).ToUpper().Replace(".ZIP",""));
                                        // Parses the installed file's FileVersion string, so a
                                        // missing or non-numeric version throws.
                                        Version installed_version = new Version(myFileVersionInfo.FileVersion);

                                        // Overwritten for each copy, so with several copies the
                                        // last one checked is the version that gets logged.
                                        up.ProgramVerzio = installed_version.ToString();
                                        // Utolsó zip file neve nagyobb mint a telepített program verziószáma?
                                        if (url_version > installed_version)
                                        {
                                            up.ProgramPaths.Add(pp);
                                            LogText += "-!Folyamat!- " + String.Format("A {0} program utvonalának megkeresése a megadott meghajtón.\n", up.ProgramName);
                                        }
                                        else
                                        {
                                            LogText += "- A "+item+" program friss ["+up.ProgramVerzio+"].\n"; 
                                        }
                                        
                                    }
                                    // All three stage flags start false for programs in either
                                    // list.
                                    up.ProgramIsBackUpZipped = false;
                                    up.ProgramIsDownloaded = false;
                                    up.ProgramIsUnZipped = false;
                                    // One outdated copy is enough to put the program in
                                    // FressProgramList. Otherwise every found copy is current and
                                    // it goes to MarFrissProgramok.
                                    if (up.ProgramPaths.Count > 0)
                                    {
                                        FressProgramList.Add(up);
                                    }
                                    else
                                    {
                                        if (MarFrissProgramok == null)
                                        {
                                            MarFrissProgramok = new List<UpdatedProgram>();
                                        }
                                        MarFrissProgramok.Add(up);
                                    }
                                    

                                }
                                else
                                {
                                    // A program not found anywhere under the folder is only logged
                                    // and appears in neither list.
                                    LogText += "-!FIGYELEM!- A " + MyProgramPath + " könyvtár alkönyvtáraiban sem található a " + nev_server + " futtatható állomány! \n";

                                }

                            }


                        }
                        else
                        {
                            LogText += "- !HIBA VAN!-Web szerviz válasza hibás válaszüzenetben nincsen meg a ERROR node.\n";
                            if (ErrorEvent != null)
                            {
                                ErrorEvent(this, "Web szerviz válasza hibás válaszüzenetben nincsen meg a ERROR node.\n");
                            }
                            return false;
                        }


                    }
                }
            }
            catch (Exception e)
            {
                SzovegFolyam = "Hiba " + e.Message;
                LogText += "- !HIBA VAN!-" + e.Message;
                if (ErrorEvent != null)
                {
                    ErrorEvent(this, "Hiba lépet fel részletek a log részben");
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// Builds a new SOAP POST request for every call, since an HttpWebRequest can be sent only
        /// once. It sets a quoted SOAPAction header naming the operation and a text/xml body in
        /// utf-8.
        /// </summary>
        public HttpWebRequest CreateWebRequest()
        {
            HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(WebServiceURL);
            webRequest.Headers.Add("SOAPAction", "\"http://progreg.lumenor.example/Services/CustomerCanBeUpdated\"");
            webRequest.ContentType = "text/xml;charset=\"utf-8\"";
            webRequest.Accept = "text/xml";
            webRequest.Method = "POST";
            return webRequest;
        }
    }
}
