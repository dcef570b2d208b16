/*
 * Debug output window. It is created and shown once, on the first read of IsDebugModel, and only
 * when the app setting IsDeBug equals "1". AddDebugInfo appends lines to a list bound to the
 * window and also writes them to the console.
 */
using System.Collections.ObjectModel;
using System.Configuration;
using System.Windows;

namespace DradaVio
{
    /// <summary>
    /// OutPutWindow.xaml 的交互逻辑
    /// </summary>
    public partial class OutPutWindow : Window
    {
        public static bool IsInitial;

         static bool isDebugModel;
        ObservableCollection<string> debugInfo = new ObservableCollection<string>();
        public OutPutWindow()
        {
            InitializeComponent();
            this.Loaded += OutPutWindow_Loaded;
        }

        public static bool IsDebugModel { get{
                FirstInitial();
                return isDebugModel;
            } }

        public static OutPutWindow Instance { get; private set; }

        /// <summary>
        /// The flag makes sure the config read and the window creation happen only on the first
        /// call.
        /// </summary>
        static void FirstInitial()
        {
            if (!IsInitial)
            {
                IsInitial = true;
                isDebugModel = ConfigurationManager.AppSettings["IsDeBug"] == "1";
                if (isDebugModel)
                {
                    var window = new OutPutWindow();
                    Instance = window;
                    window.Show();
                }
            }
        }


        private void OutPutWindow_Loaded(object sender, RoutedEventArgs e)
        {
            lb.ItemsSource = debugInfo;
        }

        public static void AddDebugInfo(string s)
        {
            // The collection is bound to the list box, so it is changed on the window's dispatcher
            // thread; callers first check IsDebugModel, which creates Instance.
            Instance.Dispatcher.Invoke(() =>
            {
                Instance.debugInfo.Add(s);
            });
            System.Console.WriteLine(s);
        }
    }
}
