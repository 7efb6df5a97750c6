/*
 * Runs the main health-check window: a paged panel of per-NVR Block controls and two paged
 * DataGrids, one of trigger events and one of health statuses, for a single chosen day. All data
 * comes through one Controller instance (Con). After each query the window reads Con's lists,
 * block dictionary and page counters. The constructor builds the language table and the timers,
 * and Window_Loaded does the first load. After that, TimerMain refreshes the blocks every 3
 * seconds. TimerEvent and TimerStatus poll every 2 seconds for rows newer than the top grid row,
 * but only while their grid shows page 1.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using System.Windows.Controls;
using HealthCheck;
using System.Diagnostics;
using Color = System.Windows.Media.Color;

namespace HealthCheck {
  /// <summary>
  /// Interaction logic for MainWindow.xaml
  /// </summary>

  public partial class MainWindow : Window {
    
    /// <summary>
    /// Set at the end of the constructor; dtPicker_ValueChanged ignores picker changes until this
    /// and IsControlLoaded are both true.
    /// </summary>
    private bool IsConstructed = false;
    /// <summary>
    /// Set at the end of Window_Loaded. It keeps the initial dtPicker.Text assignment from
    /// triggering a second load, and it tells MaximizeToMonitor whether to maximize or only
    /// position the window.
    /// </summary>
    private bool IsControlLoaded = false;
    /// <summary>
    /// Number of Block controls requested per block page.
    /// </summary>
    private const int BLOCK_LIMIT = 40;
    /// <summary>
    /// Rows per DataGrid page; also used to compute the "from - to" range shown under each grid.
    /// </summary>
    private const int ALL_ROW_LIMIT = 50;
    /// <summary>
    /// Maximum number of new rows fetched on each TimerEvent or TimerStatus tick.
    /// </summary>
    private const int NEW_ROW_LIMIT = 20;
    /// <summary>
    /// Passed unchanged to the event queries (GetEventTriggerLog and GetNewTriggerEvents) and to
    /// GetNewHealthEvents.
    /// </summary>
    private bool IsIo = false;

    // Local variables
    private int IBlockPage = 1; // Block panel pager
    /// <summary>
    /// One-based page numbers requested from Con; the paging labels display Con.IEventPage and
    /// Con.IStatusPage as Con reports them.
    /// </summary>
    private int IEventPage = 1; // DataGrid Event pager
    private int IStatusPage = 1; // DataGrid Status pager
    /// <summary>
    /// Index into System.Windows.Forms.Screen.AllScreens for the monitor the window fills.
    /// </summary>
    private int IScreenId = 0;
    /// <summary>
    /// "0" selects all NVRs, as set by btnShowAll_Click; clicking a block replaces it with that
    /// block's id.
    /// </summary>
    private string StrNvrId = "0"; // State of NVR block filtering
    private string StrUserId = ""; // User ID
    /// <summary>
    /// These four hold the time window of the latest polling query. They are rebuilt on every tick
    /// from the picked day and the first grid row.
    /// </summary>
    private string StrEventStartTime; // DataGrid Event start time filtering
    private string StrEventEndTime; // DataGrid Event end time filtering
    private string StrStatusStartTime; // DataGrid Status start time filtering
    private string StrStatusEndTime; // DataGrid Status end time filtering
    /// <summary>
    /// Empty until a sorting button sets a column ("device_name" or "SourceIp") and a direction
    /// ("ASC" or "DESC"); both are passed to GetNvrPushStatus.
    /// </summary>
    private string StrSortBy; // Block panel order by
    private string StrSortDir; // Block panel sorting direction
    CultureInfo CurrentCulture;
    Controller Con;
    /// <summary>
    /// Block controls on the panel, keyed by the same id as Con.DictBlockData, so existing blocks
    /// can be updated in place rather than recreated.
    /// </summary>
    Dictionary<int, Block> DictBlocks;
    Legend WinLegend;
    RecData WinRecData;
    BackgroundWorker WorkerRecData;
    DispatcherTimer TimerMain;
    DispatcherTimer TimerEvent;
    DispatcherTimer TimerStatus;
    string StrLang;
    /// <summary>
    /// Built by SetLanguage as a LangTable, so looking up a missing key returns the key itself
    /// instead of null.
    /// </summary>
    System.Collections.Hashtable HtLang;

    /// <summary>
    /// screenId must parse as an integer, or Int32.Parse throws before any timer or Controller
    /// exists. strLang selects the Language_&lt;strLang&gt;.csv file and the display culture.
    /// </summary>
    public MainWindow(string screenId, string userId, string strLang) {
      InitializeComponent();

      StrLang = strLang;
      // Runs right after InitializeComponent, because it writes text into named controls that must
      // already exist.
      SetLanguage(strLang);

      // Show the ToolTip without delay
      ToolTipService.InitialShowDelayProperty.OverrideMetadata(typeof(DependencyObject),
        new FrameworkPropertyMetadata(0));

      // Set how long the ToolTip stays visible without the mouse moving
      ToolTipService.ShowDurationProperty.OverrideMetadata(typeof(DependencyObject),
        new FrameworkPropertyMetadata(Int32.MaxValue));

      IsIo = false;

      // Initialize variables
      IBlockPage = 1;
      IEventPage = 1;
      IStatusPage = 1;
      IScreenId = Int32.Parse(screenId);
      StrNvrId = "0";
      StrUserId = userId;
      StrSortBy = "";
      StrSortDir = "";

      // Initialize objects
      Con = new Controller();
      // Con is created before anything that reads it; the user name lookup is its first query.
      txtUser.Text = Con.GetUserName(StrUserId);
      DictBlocks = new Dictionary<int, Block>();

      // Initialize background workers
      WorkerRecData = new BackgroundWorker();
      // The worker only rebuilds record data for the RecData dialog; the completed handler runs
      // back on the UI thread.
      WorkerRecData.DoWork += new DoWorkEventHandler(WorkerRecData_DoWork);
      WorkerRecData.RunWorkerCompleted += new RunWorkerCompletedEventHandler(WorkerRecData_RunWorkerCompleted);

      // Initialize timers
      TimerMain = new DispatcherTimer();
      // TimerMain is only created here and started in Window_Loaded. The Event and Status timers
      // are started by LoadEvent and LoadStatus.
      TimerMain.Interval = TimeSpan.FromSeconds(3);
      TimerMain.Tick += new EventHandler(TimerMain_Tick);

      TimerEvent = new DispatcherTimer();
      TimerEvent.Interval = TimeSpan.FromSeconds(2);
      TimerEvent.Tick += new EventHandler(TimerEvent_Tick);

      TimerStatus = new DispatcherTimer();
      TimerStatus.Interval = TimeSpan.FromSeconds(2);
      TimerStatus.Tick += new EventHandler(TimerStatus_Tick);

      IsConstructed = true;
    }

    /// <summary>
    /// Order matters here. The date text is set while IsControlLoaded is still false, so the
    /// picker's change handler does not load a second time. SetCultureInfo runs before SetDateTime,
    /// whose clock formats with CurrentCulture. MaximizeToMonitor runs last, after IsControlLoaded
    /// is true, so it maximizes the window.
    /// </summary>
    private void Window_Loaded(object sender, RoutedEventArgs e) {
      DateTime dt = DateTime.Now;

      // Load DataGrid Event and Status
      dtPicker.Text = dt.ToString("yyyy-MM-dd");

      // Loads page 1 of both grids for today; this also starts the two polling timers.
      LoadEventAndStatus(dt);
      // The first call adds a Block for every entry Con returns, because DictBlocks is still
      // empty.
      UpdateBlocks(false);
      TimerMain.Start();

      LoadLogo();
      SetCultureInfo();
      SetDateTime();

      // HtLang already exists here because the constructor built it; the legend window is owned by
      // this window.
      WinLegend = new Legend(HtLang);
      WinLegend.Owner = this;

      // Set logo tooltip
      string strLogotip = Con.StrCompany + " CMS Health Check\nVersion 2.2.0.0\nCopyright © " + DateTime.Now.Year + " " + Con.StrCompany + ". All rights reserved.\nThe " + Con.StrCompany + " CMS Health Check and its user interface are\nprotected by trademark and other pending or existing intellectual property\nrights";
      // Adds a longer rights clause when the company name from Con contains a particular name; any
      // other name ends the sentence with a period.
      if (Con.StrCompany.ToLower().Contains("melbetra")) {
        strLogotip += " in the Republic of China (Taiwan) and other countries.";
      } else {
        strLogotip += ".";
      }
      imgLogo.ToolTip = strLogotip;

      IsControlLoaded = true;
      MaximizeToMonitor(IScreenId);
    }
    
    /// <summary>
    /// Missing keys come back as the key itself. For example, HtLang["HC:uiOf"] yields the text
    /// "HC:uiOf" when the CSV has no such row, so the ToString() calls in SetLanguage never see
    /// null.
    /// </summary>
    private class LangTable : System.Collections.Hashtable {
      public override object this[object key] {
        get { return base[key] ?? key; }
        set { base[key] = value; }
      }
    }

    /// <summary>
    /// Each CSV line is "key,value". Only the first two comma-separated fields are used, so the
    /// language names that follow are ignored. A line without a comma throws an index error, and a
    /// repeated key makes Hashtable.Add throw. If the file is missing, the table stays empty and
    /// every label shows its key.
    /// </summary>
    private void SetLanguage(string strLang) {
      HtLang = new LangTable();
      // The file is looked up next to the executable, e.g. strLang "English" reads
      // Language_English.csv from the application base directory.
      string strFileLang = string.Format("{0}\\Language_{1}.csv", AppDomain.CurrentDomain.BaseDirectory, strLang);
      List<string> listLang = new List<string>();
      if (File.Exists(strFileLang)) {
        HtLang.Clear();
        listLang = File.ReadAllLines(strFileLang).ToList();
      }
      foreach (string strTerm in listLang) {
        HtLang.Add(strTerm.Split(',')[0], strTerm.Split(',')[1]);
      }

      // Tab top
      txtLoginAs.Text = HtLang["HC:uiLoggedIn"].ToString(); // Logged in as,使用者:,用戶:,Uživatel:,Вы вошли как:
      txtBlockSize.Text = HtLang["HC:uiBLockSize"].ToString(); // Block View,區塊檢視,區塊檢視,Blok,Обзор блоков
      txtBtnLegend.Text = HtLang["HC:btnLegend"].ToString(); // Legend,狀態說明,狀態說明,Legenda,Условные обозначения

      // Tab middle
      txtShowFor.Text = HtLang["HC:uiShowFor"].ToString(); // Show for,過濾條件,過濾條件,Zobrazit pro,Показать для
      txtDevice.Text = HtLang["HC:uiAllNVR"].ToString(); // All NVR/DVR,所有 NVR/DVR,所有 NVR/DVR,Všechny NVR/DVR,Все NVR/DVR
      txtBtnShowAll.Text = HtLang["HC:btnAllNVR"].ToString(); // All NVR/DVR,所有 NVR/DVR,所有 NVR/DVR,Všechny NVR/DVR,Все NVR/DVR
      btnPrevDate.ToolTip = HtLang["HC:ttPrevDay"].ToString(); // Previous day,前一天,前一天,Předchozí den,Предыдущий день
      btnNextDate.ToolTip = HtLang["HC:ttNextDay"].ToString(); // Next day,後一天,後一天,Další den,Следующий день

      // Tab bottom - column tooltip
      colEventName.Header = HtLang["HC:uiEventName"].ToString(); // Event Name,事件名稱,事件名稱,Jméno události,имя События
      colMapID.Header = HtLang["HC:uiMapId"].ToString(); // Map ID,監控端識別碼,監控端識別碼,Mapování ID,Mapping ID
      colEventDeviceName.Header = HtLang["MW:DeviceNameColumnUser"].ToString(); // Device Name,設備名稱,設備名稱,Jméno zařízení,Имя устройства
      colEventIP.Header = HtLang["MW:IPAddressColumnUser"].ToString(); // IP,IP 地址,IP 地址,IP adresa,IP-адрес
      colEventPort.Header = HtLang["MW:PortColumnDev"].ToString(); // Port,Port,Port,Port,Порт
      colEventTime.Header = HtLang["HC:uiStatusTime"].ToString(); // Time,時間,時間,Čas,Время

      // Tab bottom - column tooltip
      colHealthStatus.Header = HtLang["HC:uiHealthStatus"].ToString(); // Health Status,健康狀態,健康狀態,Health Status,Health Status
      colNVRName.Header = HtLang["HC:uiNVRName"].ToString(); // NVR Name,NVR 名稱,NVR 名稱,Jméno NVR,Имя NVR
      colStatusDeviceName.Header = HtLang["MW:DeviceNameColumnUser"].ToString(); // Device Name,設備名稱,設備名稱,Jméno zařízení,Имя устройства
      colCh.Header = HtLang["MW:uiMappingCh"].ToString(); // Channel,效道,效道,Kanál,канал
      colStatusIP.Header = HtLang["MW:IPAddressColumnUser"].ToString(); // IP,IP 地址,IP 地址,IP adresa,IP-адрес
      colStatusPort.Header = HtLang["MW:PortColumnDev"].ToString(); // Port,Port,Port,Port,Порт
      colStatusTime.Header = HtLang["HC:uiStatusTime"].ToString(); // Time,時間,時間,Čas,Время

      // Paging
      txtBlockPageLabel.Text = HtLang["MW:uiPage"].ToString(); // Page,Page,Page,Page,Страница
      txtEventPageLabel.Text = HtLang["MW:uiPage"].ToString(); // Page,Page,Page,Page,Страница
      txtStatusPageLabel.Text = HtLang["MW:uiPage"].ToString(); // Page,Page,Page,Page,Страница
      txtBlockOfLabel.Text = HtLang["HC:uiOf"].ToString(); // of,共計,共計,,,из
      txtEventOfLabel.Text = HtLang["HC:uiOf"].ToString(); // of,共計,共計,,,из
      txtStatusOfLabel.Text = HtLang["HC:uiOf"].ToString(); // of,共計,共計,,из
      txtEventView.Text = HtLang["HC:uiNoRecord"].ToString(); // No record,無資料,無資料,,Нет записей
      txtStatusView.Text = HtLang["HC:uiNoRecord"].ToString(); // No record,無資料,無資料,,Нет записей

      // Paging tooltips
      btnBlockFirstPage.ToolTip = HtLang["HC:ttFirstPage"].ToString(); // First page,第一頁,第一頁,,Първая страница
      btnEventFirstPage.ToolTip = HtLang["HC:ttFirstPage"].ToString(); // First page,第一頁,第一頁,,Първая страница
      btnStatusFirstPage.ToolTip = HtLang["HC:ttFirstPage"].ToString(); // First page,第一頁,第一頁,,Первая страница
      btnBlockPrevPage.ToolTip = HtLang["HC:ttPrevPage"].ToString(); // Previous page,前一頁,前一頁,Předchozí stránka,Предыдущая страница
      btnEventPrevPage.ToolTip = HtLang["HC:ttPrevPage"].ToString(); // Previous page,前一頁,前一頁,Předchozí stránka,Предыдущая страница
      btnStatusPrevPage.ToolTip = HtLang["HC:ttPrevPage"].ToString(); // Previous page,前一頁,前一頁,Předchozí stránka,Предыдущая страница
      btnBlockNextPage.ToolTip = HtLang["HC:ttNextPage"].ToString(); // Next page,後一頁,後一頁,Další stránka,Следующая страница
      btnEventNextPage.ToolTip = HtLang["HC:ttNextPage"].ToString(); // Next page,後一頁,後一頁,Další stránka,Следующая страница
      btnStatusNextPage.ToolTip = HtLang["HC:ttNextPage"].ToString(); // Next page,後一頁,後一頁,Další stránka,Следующая страница
      btnBlockLastPage.ToolTip = HtLang["HC:ttLastPage"].ToString(); // Last page,最後一頁,最後一頁,Poslední stránka,Последняя страница
      btnEventLastPage.ToolTip = HtLang["HC:ttLastPage"].ToString(); // Last page,最後一頁,最後一頁,Poslední stránka,Последняя страница
      btnStatusLastPage.ToolTip = HtLang["HC:ttLastPage"].ToString(); // Last page,最後一頁,最後一頁,Poslední stránka,Последняя страница
    }

    /// <summary>
    /// An index outside Screen.AllScreens leaves the window where it is. Screen reports pixels
    /// while WPF positions use device-independent units, so the working area is scaled by the ratio
    /// of the primary screen's height in WPF units to its height in pixels.
    /// </summary>
    private void MaximizeToMonitor(int iScreenID) {
      // Get desktop working area from OS
      System.Windows.Forms.Screen[] screens = System.Windows.Forms.Screen.AllScreens;
      System.Windows.Forms.Screen screen = (iScreenID >= 0 && iScreenID < screens.Length) ? screens[iScreenID] : null;
      if (screen != null) {
        // Manual placement is needed for Left/Top to take effect when this runs before the window
        // is shown.
        if (!IsControlLoaded) WindowStartupLocation = WindowStartupLocation.Manual;
        System.Drawing.Rectangle r = screen.WorkingArea;
        // For example, a 1080-pixel primary screen at 150% scaling has
        // SystemParameters.PrimaryScreenHeight 720, giving 0.667. A 1920x1040 working area then
        // becomes 1280x693.3 units. The same factor is applied to every monitor.
        double dpiScale = SystemParameters.PrimaryScreenHeight / System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height;

        // Maximize window to target monitor (Screen ID)
        this.Left = r.Left * dpiScale;
        this.Top = r.Top * dpiScale;
        this.Width = r.Width * dpiScale;
        this.Height = r.Height * dpiScale;

        // After load, maximizing keeps the window filling the monitor it was just moved to.
        if (IsControlLoaded) this.WindowState = WindowState.Maximized;
      }
    }

    private void LoadEventAndStatus(DateTime date) {
      LoadEvent(date);
      LoadStatus(date);
    }

    /// <summary>
    /// The query covers the whole picked day, from 00:00:00 to 23:59:59. Con fills Con.ListEvent
    /// and the paging totals, and the grid is re-pointed at that list and refreshed, because the
    /// list is updated in place.
    /// </summary>
    private void LoadEvent(DateTime date) {
      Con.GetEventTriggerLog(StrNvrId, date.ToString("yyyy-MM-dd 00:00:00"), date.ToString("yyyy-MM-dd 23:59:59"), IEventPage, ALL_ROW_LIMIT, StrLang, IsIo);
      dgEvent.ItemsSource = Con.ListEvent;
      dgEvent.Items.Refresh();
      // Polling is started only for page 1, because new rows are fetched relative to the top row.
      // Callers stop the timer before reloading, so a later page leaves polling off.
      if (IEventPage == 1) TimerEvent.Start(); // New events come only onto the first page
      UpdateEventPaging();
    }

    /// <summary>
    /// Same flow as LoadEvent, for Con.ListStatus; no IsIo argument is passed.
    /// </summary>
    private void LoadStatus(DateTime date) {
      Con.GetNvrPushLog(StrNvrId, date.ToString("yyyy-MM-dd 00:00:00"), date.ToString("yyyy-MM-dd 23:59:59"), IStatusPage, ALL_ROW_LIMIT, StrLang);
      dgStatus.ItemsSource = Con.ListStatus;
      dgStatus.Items.Refresh();
      if (IStatusPage == 1) TimerStatus.Start(); // New statuses come only onto the first page
      UpdateStatusPaging();
    }

    /// <summary>
    /// This DispatcherTimer constructor overload starts the timer itself, so no Start call or
    /// stored reference is needed. The clock text refreshes each second in CurrentCulture's full
    /// date/time pattern.
    /// </summary>
    private void SetDateTime() {
      DispatcherTimer dispatcherTimer = new DispatcherTimer(
        new TimeSpan(0, 0, 1), // 1 second interval between each Tick
        DispatcherPriority.Normal,
        delegate {
          txtDateTime.Text = DateTime.Now.ToString(CurrentCulture.DateTimeFormat.FullDateTimePattern, CurrentCulture);
        },
        this.Dispatcher);
    }

    /// <summary>
    /// If GetCompanyInfo reports failure, the logo keeps whatever image it already has and
    /// Con.CheckOEM is called instead.
    /// </summary>
    private void LoadLogo() {
      if (Con.GetCompanyInfo()) {
        imgLogo.Source = Con.ImageLogo;
      } else {
        Con.CheckOEM();
      }
    }

    /// <summary>
    /// Matches StrLang case-insensitively on either the English or the native language name. For
    /// example, "Czech" selects cs-CZ. Any unmatched language falls back to the invariant culture.
    /// </summary>
    private void SetCultureInfo() {
      CultureInfo czTW = new CultureInfo("zh-TW"); // Taiwan
      CultureInfo czCZ = new CultureInfo("cs-CZ"); // Czech Republic
      CultureInfo czRU = new CultureInfo("ru-RU"); // Russia

      if (StrLang.ToLower().Contains("chinese") || StrLang.ToLower().Contains("中文")) {
        CurrentCulture = czTW;
      } else if (StrLang.ToLower().Contains("czech") || StrLang.ToLower().Contains("čeština")) {
        CurrentCulture = czCZ;
      } else if (StrLang.ToLower().Contains("russian") || StrLang.ToLower().Contains("ру́сский")) {
        CurrentCulture = czRU;
      } else {
        CurrentCulture = CultureInfo.InvariantCulture;
      }
    }

    /// <summary>
    /// With isReload false, blocks still present in Con.DictBlockData keep their position and are
    /// updated in place. Only ids that disappeared are removed, and new ids are appended at the
    /// end. isReload true clears everything first, so the panel order follows the new sort.
    /// </summary>
    private void UpdateBlocks(bool isReload = false) {
      if (isReload) {
        wrapPanel.Children.Clear();
        DictBlocks.Clear();
      }

      // Query NVR blocks
      Con.GetNvrPushStatus(StrLang, IBlockPage, BLOCK_LIMIT, StrSortBy, StrSortDir);

      // Keys are copied to a list first because removing entries from DictBlocks while enumerating
      // its Keys would throw.
      List<int> list = new List<int>();
      foreach (int id in DictBlocks.Keys) {
        list.Add(id);
      }

      foreach (int id in list) {
        // Remove non-existed blocks
        if (!Con.DictBlockData.ContainsKey(id)) {
          wrapPanel.Children.Remove(DictBlocks[id]);
          DictBlocks.Remove(id);
        }
      }

      foreach (KeyValuePair<int, MainBlockData> pair in Con.DictBlockData) {
        int id = pair.Key;
        MainBlockData data = pair.Value;

        if (!DictBlocks.ContainsKey(id)) {
          //Create controls
          DictBlocks[id] = new Block(data, HtLang);
          // Each new block is wired once here; reused blocks keep their existing handlers.
          DictBlocks[id].OnClick += Block_OnClick;
          DictBlocks[id].OnRecData += Block_OnRecData;
          wrapPanel.Children.Add(DictBlocks[id]);
        } else {
          // Update controls
          DictBlocks[id].UpdateBlock(data);
        }
      }

      UpdateBlockPaging();
    }

    /// <summary>
    /// Unlike the grid paging, this shows the window's own IBlockPage alongside Con's total.
    /// Next/Last are disabled on the last page or when there is one page or none. The page box is
    /// editable only when there is more than one page.
    /// </summary>
    private void UpdateBlockPaging() {
      txtBlockPage.Text = IBlockPage.ToString();
      txtBlockTotalPages.Text = Con.IBlockTotalPages.ToString();

      if (IBlockPage > 1) {
        btnBlockFirstPage.IsEnabled = true;
        btnBlockPrevPage.IsEnabled = true;
      } else {
        btnBlockFirstPage.IsEnabled = false;
        btnBlockPrevPage.IsEnabled = false;
      }

      if (Con.IBlockTotalPages > 1 && IBlockPage != Con.IBlockTotalPages) {
        btnBlockNextPage.IsEnabled = true;
        btnBlockLastPage.IsEnabled = true;
      } else {
        btnBlockNextPage.IsEnabled = false;
        btnBlockLastPage.IsEnabled = false;
      }

      if (Con.IBlockTotalPages > 1) {
        txtBlockPage.IsEnabled = true;
      } else {
        txtBlockPage.IsEnabled = false;
      }
    }

    // Load DataGrid Event and Status for the clicked NVR
    private void Block_OnClick(object sender, object data) {
      IEventPage = 1;
      IStatusPage = 1;

      StrNvrId = data.ToString();

      txtDevice.Text = Con.DictBlockData[Convert.ToInt32(data)].Name;

      // Stop timer while query
      TimerEvent.Stop();
      TimerStatus.Stop();

      // Convert input text to DateTime
      DateTime dt = DateTime.Parse(dtPicker.Text);

      // Load DataGrid Event and Status
      LoadEventAndStatus(dt);
    }

    /// <summary>
    /// sender is the block's id and data is passed to the dialog as text. ShowDialog blocks until
    /// the dialog closes, while refresh requests still arrive through OnRefresh.
    /// </summary>
    private void Block_OnRecData(object sender, object data) {
      WinRecData = new RecData(Con.FormatRecordData((int)sender, false), (int)sender, data.ToString());
      WinRecData.OnRefresh += WinRecData_OnRefresh;
      WinRecData.ShowDialog();
    }

    /// <summary>
    /// The rebuild runs on the background worker. Calling RunWorkerAsync while a previous run is
    /// still busy throws InvalidOperationException.
    /// </summary>
    private void WinRecData_OnRefresh(object sender, object data) {
      WorkerRecData.RunWorkerAsync(data);
    }

    private void WorkerRecData_DoWork(object sender, DoWorkEventArgs e) {
      // The true flag is passed only from this refresh path; the initial dialog data uses false.
      e.Result = Con.FormatRecordData((int)e.Argument, true);
    }

    private void WorkerRecData_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e) {
      // The result is cast back to the nested record dictionary that FormatRecordData returns and
      // handed to the open dialog.
      WinRecData.RefreshRecData(e.Result as SortedDictionary<int, SortedDictionary<DateTime, DailyRecords>>);
    }

    private void btnShowAll_Click(object sender, RoutedEventArgs e) {
      IEventPage = 1;
      IStatusPage = 1;

      // "0" clears the NVR filter, matching the field's initial value.
      StrNvrId = "0";

      txtDevice.Text = "All NVR/DVR";

      // Stop timer while query
      TimerEvent.Stop();
      TimerStatus.Stop();

      // Convert input text to DateTime
      DateTime dt = DateTime.Parse(dtPicker.Text);

      // Load DataGrid Event and Status
      LoadEventAndStatus(dt);
    }

    private void TimerMain_Tick(object sender, EventArgs e) {
      // Passing false keeps existing blocks and their positions, so a refresh does not rebuild the
      // panel.
      UpdateBlocks(false); // False to update the existing blocks
    }

    // Load new DataGrid Event
    private void TimerEvent_Tick(object sender, EventArgs e) {
      UpdateEvent();
    }

    /// <summary>
    /// Fetches rows newer than the grid's first row. The start time is the picked day plus the time
    /// part of ListEvent[0].StatusTime. If that time part is "08:15:30", the query spans 08:15:30
    /// to 23:59:59 of the picked day. With an empty grid it starts at 00:00:00.
    /// </summary>
    private void UpdateEvent() {
      // Load events which has not yet shown
      StrEventStartTime = dtPicker.Text + " ";
      if (Con.ListEvent.Count > 0) StrEventStartTime += Con.ListEvent[0].StatusTime.Split(' ')[1];
      else StrEventStartTime += "00:00:00";
      // Parsing and reformatting keeps the same day and only replaces the time with 23:59:59.
      StrEventEndTime = DateTime.Parse(StrEventStartTime).ToString("yyyy-MM-dd 23:59:59");

      // Con adds the new rows to ListEvent, so refreshing the existing ItemsSource is enough; no
      // re-binding is needed.
      Con.GetNewTriggerEvents(StrNvrId, StrEventStartTime, StrEventEndTime, NEW_ROW_LIMIT, StrLang, IsIo);
      dgEvent.Items.Refresh();
      UpdateEventView();
    }

    // Load new DataGrid Status
    private void TimerStatus_Tick(object sender, EventArgs e) {
      UpdateStatus();
    }

    /// <summary>
    /// Same polling scheme as UpdateEvent, applied to ListStatus and GetNewHealthEvents.
    /// </summary>
    private void UpdateStatus() {
      // Load statuses which has not yet shown
      StrStatusStartTime = dtPicker.Text + " ";
      if (Con.ListStatus.Count > 0) StrStatusStartTime += Con.ListStatus[0].StatusTime.Split(' ')[1];
      else StrStatusStartTime += "00:00:00";
      StrStatusEndTime = DateTime.Parse(StrStatusStartTime).ToString("yyyy-MM-dd 23:59:59");

      Con.GetNewHealthEvents(StrNvrId, StrStatusStartTime, StrStatusEndTime, NEW_ROW_LIMIT, StrLang, IsIo);
      dgStatus.Items.Refresh();
      UpdateStatusView();
    }

    // Block paging

    private void btnBlockFirstPage_Click(object sender, RoutedEventArgs e) {
      // Each block paging action resets the size slider to 0, so blocks are shown at default size
      // again when the slider had been moved.
      IBlockPage = 1;
      UpdateBlocks();
      sliderBlockSize.Value = 0;
    }

    private void btnBlockPrevPage_Click(object sender, RoutedEventArgs e) {
      // Relies on the Prev button being disabled on page 1, so the page never drops below 1
      // through this button.
      IBlockPage--;
      UpdateBlocks();
      sliderBlockSize.Value = 0;
    }

    private void btnBlockNextPage_Click(object sender, RoutedEventArgs e) {
      IBlockPage++;
      UpdateBlocks();
      sliderBlockSize.Value = 0;
    }

    private void btnBlockLastPage_Click(object sender, RoutedEventArgs e) {
      IBlockPage = Con.IBlockTotalPages;
      UpdateBlocks();
      sliderBlockSize.Value = 0;
    }

    /// <summary>
    /// Only Enter applies the typed page. Text that is not a number, or a number outside 1 to the
    /// total page count, is ignored and the current page stays.
    /// </summary>
    private void txtBlockPage_KeyUp(object sender, KeyEventArgs e) {
      if (e.Key == Key.Enter) {
        int i = 1;
        if (Int32.TryParse(txtBlockPage.Text, out i)) {
          if (i > 0 && i <= Con.IBlockTotalPages) {
            IBlockPage = i;
            UpdateBlocks();
            sliderBlockSize.Value = 0;
          }
        }
      }
    }

    /// <summary>
    /// This handler loads nothing itself. It only rewrites the picker text one day earlier, and the
    /// grids reload through the picker's change handler.
    /// </summary>
    private void btnPrevDate_Click(object sender, RoutedEventArgs e) {
      // Convert input text to DateTime
      DateTime dt = DateTime.Parse(dtPicker.Text);

      dt = dt.AddDays(-1);
      dtPicker.Text = dt.ToString("yyyy-MM-dd");
    }

    private void btnNextDate_Click(object sender, RoutedEventArgs e) {
      // Convert input text to DateTime
      DateTime dt = DateTime.Parse(dtPicker.Text);

      dt = dt.AddDays(1);
      dtPicker.Text = dt.ToString("yyyy-MM-dd");
    }

    /// <summary>
    /// Resets both grids to page 1 and reloads the day. The guard skips the change made in
    /// Window_Loaded before the first load finishes.
    /// </summary>
    private void dtPicker_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e) {
      if (IsConstructed && IsControlLoaded) {
        IEventPage = 1;
        IStatusPage = 1;

        // Stop timer while query
        TimerEvent.Stop();
        TimerStatus.Stop();

        // Convert input text to DateTime
        DateTime dt = DateTime.Parse(dtPicker.Text);

        // Load DataGrid Event and Status
        LoadEventAndStatus(dt);
      }
    }

    private void btnLegend_Click(object sender, RoutedEventArgs e) {
      // Show, unlike ShowDialog, leaves the main window usable while the legend is open.
      WinLegend.Show();
    }

    private void btnSorting_Click(object sender, RoutedEventArgs e) {
      popupSorting.IsOpen = true;
    }

    /// <summary>
    /// Each sorting button restarts at block page 1 and reloads with isReload true, so the panel is
    /// rebuilt in the new order.
    /// </summary>
    private void btnAscName_Click(object sender, RoutedEventArgs e) {
      IBlockPage = 1;
      StrSortBy = "device_name";
      StrSortDir = "ASC";
      UpdateBlocks(true);
      sliderBlockSize.Value = 0;
    }

    private void btnDescName_Click(object sender, RoutedEventArgs e) {
      IBlockPage = 1;
      StrSortBy = "device_name";
      StrSortDir = "DESC";
      UpdateBlocks(true);
      sliderBlockSize.Value = 0;
    }

    private void btnAscIP_Click(object sender, RoutedEventArgs e) {
      IBlockPage = 1;
      StrSortBy = "SourceIp";
      StrSortDir = "ASC";
      UpdateBlocks(true);
      sliderBlockSize.Value = 0;
    }

    private void btnDescIP_Click(object sender, RoutedEventArgs e) {
      IBlockPage = 1;
      StrSortBy = "SourceIp";
      StrSortDir = "DESC";
      UpdateBlocks(true);
      sliderBlockSize.Value = 0;
    }

    // Event paging

    private void btnEventFirstPage_Click(object sender, RoutedEventArgs e) {
      IEventPage = 1;
      ReloadEvent();
    }

    private void btnEventPrevPage_Click(object sender, RoutedEventArgs e) {
      // Page changes rely on UpdateEventPaging having disabled the buttons that would move past
      // the first or last page.
      IEventPage--;
      ReloadEvent();
    }

    private void btnEventNextPage_Click(object sender, RoutedEventArgs e) {
      IEventPage++;
      ReloadEvent();
    }

    private void btnEventLastPage_Click(object sender, RoutedEventArgs e) {
      IEventPage = Con.IEventTotalPages;
      ReloadEvent();
    }

    private void txtEventPage_KeyUp(object sender, KeyEventArgs e) {
      if (e.Key == Key.Enter) {
        int i = 1;
        if (Int32.TryParse(txtEventPage.Text, out i)) {
          if (i > 0 && i <= Con.IEventTotalPages) {
            IEventPage = i;
            ReloadEvent();
          }
        }
      }
    }

    /// <summary>
    /// Stops polling before the query; LoadEvent restarts it only if the new page is page 1.
    /// </summary>
    private void ReloadEvent() {
      // Stop timer while query
      TimerEvent.Stop();

      // Convert input text to DateTime
      DateTime dt = DateTime.Parse(dtPicker.Text);

      // Load event
      LoadEvent(dt);
    }

    /// <summary>
    /// Reads the page and totals that Con reports after the query. For example, page 3 of 120
    /// records gives a range from 101 to 150, capped at 120, so it shows "View 101 - 120 of 120" in
    /// the loaded language.
    /// </summary>
    private void UpdateEventPaging() {
      txtEventPage.Text = Con.IEventPage.ToString();
      txtEventTotalPages.Text = Con.IEventTotalPages.ToString();

      if (Con.IEventPage > 1) {
        btnEventFirstPage.IsEnabled = true;
        btnEventPrevPage.IsEnabled = true;
      } else {
        btnEventFirstPage.IsEnabled = false;
        btnEventPrevPage.IsEnabled = false;
      }

      if (Con.IEventTotalPages > 1 && Con.IEventPage != Con.IEventTotalPages) {
        btnEventNextPage.IsEnabled = true;
        btnEventLastPage.IsEnabled = true;
      } else {
        btnEventNextPage.IsEnabled = false;
        btnEventLastPage.IsEnabled = false;
      }

      if (Con.IEventTotalPages > 1) {
        txtEventPage.IsEnabled = true;
      } else {
        txtEventPage.IsEnabled = false;
      }

      if (Con.IEventTotalRecords == 0) {
        txtEventView.Text = HtLang["HC:uiNoRecord"].ToString(); // No record,無資料,無資料,,Нет записей
      } else {
        int i = (Con.IEventPage - 1) * ALL_ROW_LIMIT + 1;
        int j = Con.IEventPage * ALL_ROW_LIMIT;
        if (j > Con.IEventTotalRecords) j = Con.IEventTotalRecords;
        txtEventView.Text = string.Format("{0} {1} - {2} {3} {4}", HtLang["HC:uiView"].ToString(), i, j, HtLang["HC:uiOf"].ToString(), Con.IEventTotalRecords);
      }
    }

    /// <summary>
    /// Re-renders only the range label after a polling tick, because new rows change the total
    /// record count.
    /// </summary>
    private void UpdateEventView() {
      if (Con.IEventTotalRecords == 0) {
        txtEventView.Text = HtLang["HC:uiNoRecord"].ToString(); // No record,無資料,無資料,,Нет записей
      } else {
        // Con.IEventPage is forced to 1 when it is 0; otherwise the range would read -49 to 0.
        if (Con.IEventPage == 0) Con.IEventPage = 1;
        int i = (Con.IEventPage - 1) * ALL_ROW_LIMIT + 1;
        int j = Con.IEventPage * ALL_ROW_LIMIT;
        if (j > Con.IEventTotalRecords) j = Con.IEventTotalRecords;
        txtEventView.Text = string.Format("{0} {1} - {2} {3} {4}", HtLang["HC:uiView"].ToString(), i, j, HtLang["HC:uiOf"].ToString(), Con.IEventTotalRecords);
      }
    }

    // Status paging

    private void btnStatusFirstPage_Click(object sender, RoutedEventArgs e) {
      IStatusPage = 1;
      ReloadStatus();
    }

    private void btnStatusPrevPage_Click(object sender, RoutedEventArgs e) {
      IStatusPage--;
      ReloadStatus();
    }

    private void btnStatusNextPage_Click(object sender, RoutedEventArgs e) {
      IStatusPage++;
      ReloadStatus();
    }

    private void btnStatusLastPage_Click(object sender, RoutedEventArgs e) {
      IStatusPage = Con.IStatusTotalPages;
      ReloadStatus();
    }

    private void txtStatusPage_KeyUp(object sender, KeyEventArgs e) {
      if (e.Key == Key.Enter) {
        int i = 1;
        if (Int32.TryParse(txtStatusPage.Text, out i)) {
          if (i > 0 && i <= Con.IStatusTotalPages) {
            IStatusPage = i;
            ReloadStatus();
          }
        }
      }
    }

    /// <summary>
    /// Same pattern as ReloadEvent, for the status grid and its timer.
    /// </summary>
    private void ReloadStatus() {
      // Stop timer while query
      TimerStatus.Stop();

      // Convert input text to DateTime
      DateTime dt = DateTime.Parse(dtPicker.Text);

      // Load DataGrid Status
      LoadStatus(dt);
    }

    /// <summary>
    /// Mirrors UpdateEventPaging, except the page box here is enabled whenever there is at least
    /// one page.
    /// </summary>
    private void UpdateStatusPaging() {
      txtStatusPage.Text = Con.IStatusPage.ToString();
      txtStatusTotalPages.Text = Con.IStatusTotalPages.ToString();

      if (Con.IStatusPage > 1) {
        btnStatusFirstPage.IsEnabled = true;
        btnStatusPrevPage.IsEnabled = true;
      } else {
        btnStatusFirstPage.IsEnabled = false;
        btnStatusPrevPage.IsEnabled = false;
      }

      if (Con.IStatusTotalPages > 1 && Con.IStatusPage != Con.IStatusTotalPages) {
        btnStatusNextPage.IsEnabled = true;
        btnStatusLastPage.IsEnabled = true;
      } else {
        btnStatusNextPage.IsEnabled = false;
        btnStatusLastPage.IsEnabled = false;
      }

      if (Con.IStatusTotalPages >= 1) {
        txtStatusPage.IsEnabled = true;
      } else {
        txtStatusPage.IsEnabled = false;
      }

      if (Con.IStatusTotalRecords == 0) {
        txtStatusView.Text = HtLang["HC:uiNoRecord"].ToString(); // No record,無資料,無資料,,Нет записей
      } else {
        int i = (Con.IStatusPage - 1) * ALL_ROW_LIMIT + 1;
        int j = Con.IStatusPage * ALL_ROW_LIMIT;
        if (j > Con.IStatusTotalRecords) j = Con.IStatusTotalRecords;
        txtStatusView.Text = string.Format("{0} {1} - {2} {3} {4}", HtLang["HC:uiView"].ToString(), i, j, HtLang["HC:uiOf"].ToString(), Con.IStatusTotalRecords);
      }
    }

    private void UpdateStatusView() {
      if (Con.IStatusTotalRecords == 0) {
        txtStatusView.Text = HtLang["HC:uiNoRecord"].ToString(); // No record,無資料,無資料,,Нет записей
      } else {
        // Con.IStatusPage is forced to 1 when it is 0, for the same reason as in UpdateEventView.
        if (Con.IStatusPage == 0) Con.IStatusPage = 1;
        int i = (Con.IStatusPage - 1) * ALL_ROW_LIMIT + 1;
        int j = Con.IStatusPage * ALL_ROW_LIMIT;
        if (j > Con.IStatusTotalRecords) j = Con.IStatusTotalRecords;
        txtStatusView.Text = string.Format("{0} {1} - {2} {3} {4}", HtLang["HC:uiView"].ToString(), i, j, HtLang["HC:uiOf"].ToString(), Con.IStatusTotalRecords);
      }
    }

    /// <summary>
    /// The slider value is truncated to int; only its sign matters to ResizeBlocks.
    /// </summary>
    private void sliderBlockSize_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e) {
      ResizeBlocks((int)e.NewValue);
    }

    /// <summary>
    /// Picks sizes by channel count (up to 4, up to 8, more) and by the sign of scale: negative is
    /// compact, 0 is default, positive is large. For example, a 6-channel block at positive scale
    /// becomes 590 by 105 with 16-point channel text. Compact also removes border padding.
    /// </summary>
    private void ResizeBlocks(int scale) {
      foreach (KeyValuePair<int, Block> pair in DictBlocks) {
        int id = pair.Key;
        Block control = pair.Value;

        double blockHeight;
        double blockWidth;
        double chRowHeight;
        double padding;
        double fontSize;

        if (control.Chs <= 4) {
          blockHeight = 95;
          blockWidth = 220;
          chRowHeight = 45;
          padding = 5;
          fontSize = 12;

          if (scale < 0) {
            blockHeight = 72.5;
            blockWidth = 220;
            chRowHeight = 22.5;
            padding = 0;
            fontSize = 12;
          } else if (scale > 0) {
            blockHeight = 105;
            blockWidth = 295;
            chRowHeight = 55;
            padding = 5;
            fontSize = 16;
          }
        } else if (control.Chs <= 8) {
          blockHeight = 95;
          blockWidth = 440;
          chRowHeight = 45;
          padding = 5;
          fontSize = 12;

          if (scale < 0) {
            blockHeight = 72.5;
            blockWidth = 440;
            chRowHeight = 22.5;
            padding = 0;
            fontSize = 12;
          } else if (scale > 0) {
            blockHeight = 105;
            blockWidth = 590;
            chRowHeight = 55;
            padding = 5;
            fontSize = 16;
          }
        } else {
          blockHeight = 140;
          blockWidth = 440;
          chRowHeight = 90;
          padding = 5;
          fontSize = 12;

          if (scale < 0) {
            blockHeight = 95;
            blockWidth = 440;
            chRowHeight = 45;
            padding = 0;
            fontSize = 12;
          } else if (scale > 0) {
            blockHeight = 160;
            blockWidth = 590;
            chRowHeight = 110;
            padding = 5;
            fontSize = 16;
          }
        }

        // MinWidth is set along with Width so the wrap panel cannot shrink a block below its
        // chosen width.
        DictBlocks[id].gridBlock.Height = blockHeight;
        DictBlocks[id].gridBlock.Width = blockWidth;
        DictBlocks[id].gridBlock.MinWidth = blockWidth;
        DictBlocks[id].rowChannels.Height = new GridLength(chRowHeight);

        foreach (Border border in DictBlocks[id].ListBorder) {
          border.Padding = new Thickness(padding);
        }

        // ListChNum and ListChStat are walked with the same index, so the loop expects ListChStat
        // to have at least as many entries as ListChNum.
        for (int i = 0; i < DictBlocks[id].ListChNum.Count; i++) {
          DictBlocks[id].ListChNum[i].FontSize = fontSize;
          DictBlocks[id].ListChStat[i].FontSize = fontSize;
        }
      }
    }

    /// <summary>
    /// A double-click opens a web page in the default browser. Any failure to start it is
    /// swallowed, so the click does nothing.
    /// </summary>
    private void imgLogo_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
      try {
        if (e.ClickCount > 1) {
          System.Diagnostics.Process.Start("http://www.melbetra.com.tw");
        }
      } catch { }
    }

    /// <summary>
    /// A double-click on the clock opens an online calendar page. Errors are swallowed, as on the
    /// logo.
    /// </summary>
    private void txtDateTime_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
      try {
        if (e.ClickCount > 1) {
          System.Diagnostics.Process.Start("http://www.timeanddate.com/calendar/");
        }
      } catch { }
    }
  }
}
