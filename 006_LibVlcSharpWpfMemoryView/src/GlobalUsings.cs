// Both WPF (System.Windows.Media) and LibVLCSharp define MediaPlayer; in this library it is always the LibVLC one.
global using MediaPlayer = LibVLCSharp.Shared.MediaPlayer;
