/*
 * Holds one download's data for binding. The plain properties raise no change notice, so a bound
 * view reads them once; the five progress properties store through SetProperty, which raises
 * PropertyChanged only when the new value differs.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System.Collections.Generic;

namespace op.MVVM.Model
{
    /// <summary>
    /// One download's row in the download dialog: the game, its file (PathFileName[0]) and the progress texts,
    /// which notify as the download goes.
    /// </summary>
    public class PackageInfo : ObservableObject
    {
        /// <summary>
        /// Backing fields of the notifying properties below; writing them directly skips the notice
        /// and leaves bound views stale.
        /// </summary>
        private double _Progress;
        private string _UploadSpeed, _UploadedBytesMB, _PackageSizeMB, _OverTime;

        public int ID { get; set; }
        public string GameName { get; set; }
        public string DelName { get; set; }
        public List<string> PathFileName { get; set; } = new List<string>();
        public string PackageName { get; set; }
        public string Source { get; set; }
        public string InstallName { get; set; }
        public bool CanDel { get; set; }
        /// <summary>
        /// PackageSize and UploadedBytes do not notify, so the view follows the MB text properties
        /// instead.
        /// </summary>
        public double PackageSize { get; set; }
        public long UploadedBytes { get; set; }

        public double Progress { get => _Progress; set => SetProperty(ref _Progress, value); }
        public string UploadSpeed { get => _UploadSpeed; set => SetProperty(ref _UploadSpeed, value); }
        public string UploadedBytesMB { get => _UploadedBytesMB; set => SetProperty(ref _UploadedBytesMB, value); }
        public string PackageSizeMB { get => _PackageSizeMB; set => SetProperty(ref _PackageSizeMB, value); }
        public string OverTime { get => _OverTime; set => SetProperty(ref _OverTime, value); }
    }
}
