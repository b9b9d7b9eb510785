using CommunityToolkit.Mvvm.ComponentModel;

namespace opacceler.MVVM
{
    /// <summary>
    /// Seam until OPAccServiceViewModel*.cs join the build: the one member the PC download dialog sets (the
    /// acceleration panel shows the download's progress). Delete this file when they join; OPAccServiceViewModel.cs
    /// holds the same property.
    /// </summary>
    public partial class OPAccServiceViewModel : ObservableObject
    {
        private string _PcDownloadProgress;

        public string PcDownloadProgress
        {
            get { return _PcDownloadProgress; }
            set { SetProperty(ref _PcDownloadProgress, value); }
        }
    }
}
