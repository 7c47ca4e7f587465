/*
 * Routes files dropped on five file widgets through an options page and then into ImageFunctions
 * operations. A drop raises a widget's WorkBegin, which shows the matching options page. When the
 * page closes, its OptionsSet is stored in _someWidgetOptionsSet and the widget's MakeWork runs,
 * calling a per-file handler that reads those options back by type. The organize widget chains the
 * set-date, rename, archive and sort widgets in turn, passing the file list along and adjusting it
 * with the path changes recorded in _locationChanges. While a widget works, dropping and the
 * language selector are disabled.
 */
using System;
using System.Threading;
using System.Diagnostics;
using System.Globalization;
using System.Collections.Generic;
using System.Windows;
using spControls.Controls;
using spControls.Functions;
using spControls.Windows;
using EvteniaCustomControls;
using Zenveren.OptionsPages;
using Zenveren.Properties;

namespace Zenveren
{
    /// <summary>
    /// Логика взаимодействия для MainWindow.xaml
    /// </summary>
    public partial class MainWindow
    {
        #region Data

        /// <summary>
        /// Loaded from settings.xml in the constructor, or created and saved there when loading
        /// yields null; saved again when the window closes.
        /// </summary>
        public static Settings Settings;
        /// <summary>
        /// Accumulates the path changes returned by the sort, archive and rename operations;
        /// cleared at the start of each organize run and used by the archive step to map the file
        /// list to current paths.
        /// </summary>
        private readonly Dictionary<string, string> _locationChanges = new Dictionary<string, string>();

        private readonly System.Windows.Media.Animation.Storyboard _hideOptionsAnimation;
        private readonly System.Windows.Media.Animation.Storyboard _showOptionsAnimation;

        /// <summary>
        /// Set by the "Да, для всех" answer in the rename collision dialog, so later collisions in
        /// the same run are resolved without asking.
        /// </summary>
        private bool _isRenameAll;
        /// <summary>
        /// Last options set a page produced; each WorkFile handler reads it back through
        /// GetSomeWidgetOptions, so it must belong to the widget that is running.
        /// </summary>
        private OptionsSet _someWidgetOptionsSet;
        private ImageFunctions.RenameProblemResolver _renameProblemResolver;
        /// <summary>
        /// File list carried between organize steps, filtered and remapped as files move.
        /// </summary>
        private string[] _lastOrganizeFiles;
        /// <summary>
        /// Handler of the current organize step, kept so the next step can unsubscribe it from the
        /// widget it was attached to.
        /// </summary>
        private EventHandler _stepDone;

        #endregion

        #region M&M

        /// <summary>
        /// Initializes a new instance of the <see cref="MainWindow"/> class.
        /// </summary>
        public MainWindow()
        {
            // Установим выбор языка
            string loc = spRegistry.Resources["localization"];
            // An empty stored value keeps the system UI culture.
            if (loc != "")
                Thread.CurrentThread.CurrentUICulture = CultureInfo.GetCultureInfo(loc);

            // The culture is set before InitializeComponent so resources looked up while the XAML
            // loads use that language.
            InitializeComponent();

            // Index order matches LangSelectorSelectionChanged: 0 is the system default, 1 is
            // "uk", 2 is "en"; any other stored value leaves the selector untouched.
            switch (loc)
            {
                case "":
                    langSelector.SelectedIndex = 0;
                    break;
                case "uk":
                    langSelector.SelectedIndex = 1;
                    break;
                case "en":
                    langSelector.SelectedIndex = 2;
                    break;
            }


            // ShowOptionsCompleted and HideOptionsCompleted set the final visibility of the two
            // grids once these storyboards end.
            _showOptionsAnimation = Resources["ShowOptions"] as System.Windows.Media.Animation.Storyboard;
            _hideOptionsAnimation = Resources["HideOptions"] as System.Windows.Media.Animation.Storyboard;

            // Assignment inside the condition: Settings ends up holding either the loaded object
            // or a new default one that is written out at once.
            if ((Settings = Settings.Load("settings.xml")) == null)
                (Settings = new Settings()).Save("settings.xml");

            // The organize widget gets no handler here because it does no file work itself. Its
            // steps run through the other four widgets, and each of them unblocks the UI when it
            // finishes.
            EventHandler afterWork = (sender, args) => PrepareAfterWork(sender as spFileWidget);
            toArchive.WorkDone += afterWork;
            rename.WorkDone += afterWork;
            setDate.WorkDone += afterWork;
            sort.WorkDone += afterWork;
            // "Да, для всех" holds for one rename run only.
            rename.WorkDone += (sender, args) => _isRenameAll = false;
        }

        #endregion

        #region Events

        private void BorderedAeroWindowClosed(object sender, EventArgs e)
        {
            // Stops ImageFunctions, as PrepareAfterWork does after each run, then persists the
            // settings.
            ImageFunctions.Stop();
            Settings.Save();
        }
        #region Drag-n-drop
        private void BorderedAeroWindowDragEnter(object sender, DragEventArgs e)
        {
            // Brings the window to the front while files are dragged over it, so the drop targets
            // can be reached.
            Activate();
        }

        private void BorderedAeroWindowDragLeave(object sender, DragEventArgs e)
        {
        }
        #endregion

        private void AeroWindowLoaded(object sender, RoutedEventArgs e)
        {
            spExceptionHandler.Activate();
        }

        private void LangSelectorSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            switch (langSelector.SelectedIndex)
            {
                case 0:
                    SetLocale("");
                    break;
                case 1:
                    SetLocale("uk");
                    break;
                case 2:
                    SetLocale("en");
                    break;
            }
        }

        private static void SetLocale(string locale)
        {
            // Only a real change restarts the app; for example, with "en" stored, selecting index
            // 2 calls SetLocale("en") and nothing happens, so the constructor setting the selector
            // causes no restart.
            if (spRegistry.Resources["localization"] != locale)
            {
                spRegistry.Resources["localization"] = locale;
                // The culture is applied only at startup, so a new instance is launched from this
                // executable and the current one shuts down.
                Process.Start(System.Reflection.Assembly.GetExecutingAssembly().Location);
                Application.Current.Shutdown();
            }
        }
        #endregion

        #region OptionsPages methods
        private void ShowOptions()
        {
            // Dispatcher.Invoke lets these helpers be called from any thread; it blocks until the
            // UI change is done.
            Dispatcher.Invoke(new Action(() =>
                {
                    OptionsGrid.Visibility = ChoiceGrid.Visibility = Visibility.Visible;
                    _showOptionsAnimation.Begin();
                }));
        }

        private void HideOptions()
        {
            Dispatcher.Invoke(new Action(() =>
                {
                    // Both grids are made visible so they can be animated together;
                    // HideOptionsCompleted then hides the options grid.
                    OptionsGrid.Visibility = ChoiceGrid.Visibility = Visibility.Visible;
                    _hideOptionsAnimation.Begin();
                }));
        }

        private void SetOptionsPage(OptionsPage page)
        {
            Dispatcher.Invoke(new Action(() =>
                    {
                        OptionsGrid.Children.Clear();
                        OptionsGrid.Children.Add(page);
                    }));
        }

        private void SetBlock(bool isDropBlocked)
        {
            // One flag toggles dropping on all five widgets and the language selector, so no
            // second run or restart can start mid-work.
            langSelector.IsEnabled = organize.AllowDrop = setDate.AllowDrop = rename.AllowDrop = toArchive.AllowDrop = sort.AllowDrop = !isDropBlocked;
        }

        private void ShowOptionsCompleted(object sender, EventArgs e)
        {
            ChoiceGrid.Visibility = Visibility.Hidden;
            OptionsGrid.Visibility = Visibility.Visible;
        }

        private void HideOptionsCompleted(object sender, EventArgs e)
        {
            ChoiceGrid.Visibility = Visibility.Visible;
            OptionsGrid.Visibility = Visibility.Hidden;
        }

        private void PrepareToWork(spFileWidget sender)
        {
            Dispatcher.Invoke(new Action(() =>
                {
                    SetBlock(true);
                    // The working widget stays highlighted until PrepareAfterWork clears the flag.
                    if (sender != null)
                        sender.IsAlwaysLightColor = true;
                    // PrepareAfterWork stops ImageFunctions when the widget reports WorkDone.
                    ImageFunctions.Start();
                }));
        }

        private void PrepareAfterWork(spFileWidget sender)
        {
            Dispatcher.Invoke(new Action(() =>
                {
                    SetBlock(false);
                    if (sender != null)
                        sender.IsAlwaysLightColor = false;
                    ImageFunctions.Stop();
                }));
        }
        #endregion

        #region Buttons
        private void AboutClick(object sender, RoutedEventArgs e)
        {
            new About { Owner = this }.ShowDialog();
        }

        private void ExitClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        #endregion

        #region Work specified methods

        // Present a user with an options page
        private void WorkBegin(spFileWidget sender, string[] files, Type optionsPageType)
        {
            // Only OptionsPage subclasses are accepted; the type also needs a public constructor
            // taking a Window, checked below.
            if (!optionsPageType.IsSubclassOf(typeof(OptionsPage)))
                throw new ArgumentException(Properties.Resources.Неверный_тип_страницы_настроек, "optionsPageType");

            OptionsPage opPage = null;

            // Создать экземпляр класса
            Dispatcher.Invoke(new Action(() =>
            {
                // Built on the window's thread because a page is a WPF element; Invoke blocks, so
                // opPage is assigned before the subscription below, and the exception for a
                // missing constructor reaches the caller.
                var ctor = optionsPageType.GetConstructor(new[] { typeof(Window) });

                if (ctor != null)
                    opPage = (OptionsPage)ctor.Invoke(new object[] { this });
                else throw new Exception("Невозможно получить конструктор типа " + optionsPageType + ", принимающий Window.");
            }));

            // Подписаться на сигнал закрытия
            opPage.OptionsSetDone += (opSender, opArgs) =>
            {
                // Stored before MakeWork so the WorkFile handlers it triggers read these options.
                _someWidgetOptionsSet = opArgs;
                // Если работа не отменена
                if (!_someWidgetOptionsSet.Cancel)
                {
                    // Blocks the UI before work starts; the WorkDone handlers subscribed in the
                    // constructor undo it.
                    PrepareToWork(sender);
                    sender.MakeWork(files);
                }
                else
                {
                    // A cancelled page ends the organize chain: its next step waits on this widget.
                    sender.WorkDone -= _stepDone;
                }
                // Hidden whether the work was started or cancelled.
                HideOptions();
            };
            // Показать страницу
            SetOptionsPage(opPage);
            ShowOptions();
        }

        /// <summary>
        /// Собирает параметры последней страницы настроек и проверяет их на тип.
        /// </summary>
        /// <typeparam name="T">Ожидаемый тип параметров.</typeparam>
        private T GetSomeWidgetOptions<T>() where T : OptionsSet
        {
            // Example: after a rename page, asking for SortOptionsSet throws
            // InvalidOperationException naming both types.
            if (_someWidgetOptionsSet is T)
                return (T)_someWidgetOptionsSet;
            throw new InvalidOperationException(
                "Последние заданные настройки имеют не подходящий тип. Ожидается: "
                + typeof(T) + ", на самом деле: " + _someWidgetOptionsSet.GetType() + ".");
        }

        #endregion


        #region Action delegates

        #region Sort

        private void SortWorkBegin(object sender, spFileWidget.WorkBeginEventArgs e)
        {
            WorkBegin(sort, e.Files, typeof(SortOptionsPage));
        }

        private void SortWorkFile(object sender, spFileWidget.WorkFileEventArgs e)
        {
            SortOptionsSet op = GetSomeWidgetOptions<SortOptionsSet>();
            // Sorting passes RenameFormat.NoRename as its rename format; the returned path changes
            // are merged into _locationChanges.
            _locationChanges.AddRange(
                ImageFunctions.SortFile(e.FilePath, op.Destination, op.Format, RenameFormat.NoRename, e.Extra), true);
        }
        #endregion

        #region ToArchive

        private void ToArchiveWorkBegin(object sender, spFileWidget.WorkBeginEventArgs e)
        {
            WorkBegin(toArchive, e.Files, typeof(ToArchiveOptionsPage));
        }

        private void ToArchiveWorkFile(object sender, spFileWidget.WorkFileEventArgs e)
        {
            ToArchiveOptionsSet op = GetSomeWidgetOptions<ToArchiveOptionsSet>();
            // Archive target, sort format and extension filter all come from the archive page's
            // options.
            _locationChanges.AddRange(
                ImageFunctions.SendToArchive(e.FilePath, op.ArchivePath, op.SortFormat, op.Extentions, e.Extra), true);
        }
        #endregion

        #region SetDate

        private void SetDateWorkBegin(object sender, spFileWidget.WorkBeginEventArgs e)
        {
            WorkBegin(setDate, e.Files, typeof(SetDateOptionsPage));
        }

        private void SetDateWorkFile(object sender, spFileWidget.WorkFileEventArgs e)
        {
            SetDateOptionsSet op = GetSomeWidgetOptions<SetDateOptionsSet>();
            // Setting the date returns nothing here, so _locationChanges is left unchanged by this
            // step.
            ImageFunctions.SetDate(e.FilePath, op.SetType, op.DateSetting, e.Extra);
        }

        #endregion

        #region Rename

        private void RenameWorkBegin(object sender, spFileWidget.WorkBeginEventArgs e)
        {
            // Built once and reused; the resolver reads _isRenameAll at call time, so the flag's
            // current value always applies.
            if (_renameProblemResolver == null)
                _renameProblemResolver = (file, format) =>
                {
                    // Collisions are resolved only for the date-based formats. Answering "Yes, for
                    // all" sets _isRenameAll, and later collisions of that run are then resolved
                    // without asking. The flag is reset when the run ends.
                    if (format == RenameFormat.CodeExtraShort || format == RenameFormat.Default || format == RenameFormat.CodeShort)
                    {
                        // 3 matches none of the dialog buttons (0 "Да, для всех", 1 "Да", 2
                        // "Нет"); when the flag is already set the dialog is skipped, res stays 3
                        // and the flag alone passes the check below.
                        int res = 3;
                        if (!_isRenameAll)
                        {
                            // The dialog runs on the window's thread and Invoke waits for the
                            // answer.
                            Dispatcher.Invoke(new Action(() => res = spMessageBox.Show("Файл " + file + " невозможно переименовать, т.к. файл с конечным именем существует. Увеличить время съемки на 1 сек?",
                                "Ошибка", spMessageBox.Icon.Warning, new[] { "Да, для всех", "Да", "Нет" }, this)));
                            if (res == 0) _isRenameAll = true;
                        }
                        if (_isRenameAll || res == 1)
                        {
                            // Moves the date taken one second later, e.g. 12:00:00 becomes
                            // 12:00:01, so the date-based name can differ; true tells RenameImage
                            // the collision was handled.
                            ImageFunctions.ExifToolsDaemon.SetDateTaken(file, ImageFunctions.ExifToolsDaemon.GetDateTaken(file).AddSeconds(1));
                            return true;
                        }
                    }
                    // Other formats and a "Нет" answer return false.
                    return false;
                };

            WorkBegin(rename, e.Files, typeof(RenameOptionsPage));
        }

        private void RenameWorkFile(object sender, spFileWidget.WorkFileEventArgs e)
        {
            RenameOptionsSet op = GetSomeWidgetOptions<RenameOptionsSet>();
            // Rename results are recorded so the archive step can find files under their new
            // paths.
            _locationChanges.AddRange(
                ImageFunctions.RenameImage(e.FilePath, op.Format, e.Extra, _renameProblemResolver), true);
        }

        #endregion

        #region Organize

        private void OrganizeWorkBegin(object sender, spFileWidget.WorkBeginEventArgs e)
        {
            // Cleared so path changes from earlier runs cannot remap this run's files.
            _locationChanges.Clear();
            // Only existing files are kept. Chain order: set date, then rename, then archive, then
            // sort. Each step subscribes _stepDone to the current widget and unsubscribes it when
            // the next step starts, or WorkBegin does when its page is cancelled.
            _lastOrganizeFiles = spPath.CheckExists(e.Files, true);
            _stepDone = (sender2, args) => OrganizeRenameStep();
            setDate.WorkDone += _stepDone;
            WorkBegin(setDate, _lastOrganizeFiles, typeof(SetDateOptionsPage));
        }

        private void OrganizeRenameStep()
        {
            // Detached first so later standalone runs of the set-date widget do not re-enter the
            // chain.
            setDate.WorkDone -= _stepDone;
            _stepDone = (sender, args) => OrganizeToArchiveStep();
            rename.WorkDone += _stepDone;
            WorkBegin(rename, _lastOrganizeFiles, typeof(RenameOptionsPage));
        }

        private void OrganizeToArchiveStep()
        {
            rename.WorkDone -= _stepDone;
            _stepDone = (sender, args) => OrganizeSortStep();
            toArchive.WorkDone += _stepDone;
            // Renaming may have moved files, so the list is mapped through _locationChanges to
            // current paths before archiving.
            _lastOrganizeFiles = spPath.Update(_lastOrganizeFiles, _locationChanges, false);
            WorkBegin(toArchive, _lastOrganizeFiles, typeof(ToArchiveOptionsPage));
        }

        private void OrganizeSortStep()
        {
            toArchive.WorkDone -= _stepDone;
            _stepDone = (sender, args) => OrganizeLastStep();
            sort.WorkDone += _stepDone;
            // Archiving may have moved files away, so missing ones are dropped before sorting.
            _lastOrganizeFiles = spPath.CheckExists(_lastOrganizeFiles, true);
            WorkBegin(sort, _lastOrganizeFiles, typeof(SortOptionsPage));
        }

        private void OrganizeLastStep()
        {
            // The last step only detaches its handler, which ends the chain.
            sort.WorkDone -= _stepDone;
        }

        #endregion

        #endregion
    }

}
