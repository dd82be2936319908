namespace Seldanor.View.GUI.ViewModels
{
    /// <summary>
    /// The text of an annotation on the chart, e.g. the statistics of a selection.
    /// </summary>
    public sealed class AnnotationViewModel : ViewModelBase
    {
        private string contentText;

        public string ContentText
        {
            get => contentText;
            set
            {
                contentText = value;
                OnPropertyChanged("ContentText");
            }
        }
    }
}
