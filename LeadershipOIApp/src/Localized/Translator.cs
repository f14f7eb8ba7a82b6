using System.ComponentModel;
using Xamarin.Forms;

namespace LeadershipOIApp.Localized
{
    /// <summary>
    /// Source of the {i18n:Localized} bindings: each binding reads one key through the indexer.
    /// </summary>
    public class Translator : INotifyPropertyChanged
    {
        private static readonly Translator instance = new Translator();

        public event PropertyChangedEventHandler PropertyChanged;

        private Translator()
        {
            // The instance lives as long as the app, so it never unsubscribes.
            MessagingCenter.Subscribe<LocalizationService>(this, GlobalAppVariables.LOCALIZATION_UPDATED, (sender) => this.OnLocalizationUpdated());
        }

        public static Translator Instance
        {
            get { return instance; }
        }

        public string this[string text]
        {
            get { return LocalizedExtension.ProvideValue(text); }
        }

        private void OnLocalizationUpdated()
        {
            // Forms matches a change of an indexer binding ("[Key]") by the indexer's name "Item",
            // so every {i18n:Localized} target reads its key again.
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Item"));
        }
    }
}
