using System;
using System.Collections.Generic;
using System.Diagnostics;
using AivmLib.Model;
using Serilog;

namespace AivmLib
{
    /// <summary>
    /// The Android virtual machine's engine (VirtualBox-based: the headless VM process, its service process and
    /// its kernel driver) as the client programs see it. The VM facts below come from the session that the main
    /// client opens when it starts the engine; a program without one (the uninstaller) gets them empty and
    /// falls back to what it stored before.
    /// </summary>
    public partial class AivmHelper : IDisposable
    {
        public static AivmHelper Instance { get; } = new AivmHelper();

        public const string HeadlessProcessName = "AivmVboxHeadless";
        public const string ServiceProcessName = "AivmVboxSVC";
        public const string DriverServiceName = "AivmVboxDrv";

        /// <summary>True while a VM session is open, that is while the facts below are known.</summary>
        public bool Initialize { get; set; }

        public string VMPath { get; set; } = "";
        public string VMLogPath { get; set; } = "";
        public string BootLogPath { get; set; } = "";
        public int VirtualVersion { get; set; }
        public int VirtualReVersion { get; set; }
        public string VMRomVersion { get; set; } = "";
        public int MemorySize { get; set; }
        public int CPUCount { get; set; }
        public int GuestDpi { get; set; }

        private string m_CurrentPackName = "";

        /// <summary>The game package in the VM's foreground; LastPackName keeps the last one that was not empty.</summary>
        public string CurrentPackName
        {
            get => m_CurrentPackName;
            set
            {
                m_CurrentPackName = value ?? "";
                if (m_CurrentPackName != "") LastPackName = m_CurrentPackName;
            }
        }

        public string LastPackName { get; private set; } = "";

        /// <summary>The guest resolution, which the key layouts are kept for.</summary>
        public int Width { get; set; }

        public int Height { get; set; }

        /// <summary>The VM window's pixels per guest pixel; 0 until the VM window tells it.</summary>
        public double CurrentFit { get; set; }

        /// <summary>Degrees clockwise that the VM window shows the guest screen turned by.</summary>
        public int GuestWindowRotation { get; set; }

        /// <summary>The client's settings for one game package.</summary>
        public ExternalDataInfo ExternalDataInfo { get; set; }

        /// <summary>The key map the VM turns keys and mouse into touches with, and its fit (see CurrentFit).</summary>
        public List<KeyboardMap> KeyMap { get; private set; } = new List<KeyboardMap>();

        public float KeyMapFit { get; private set; }

        public void SetKeyMap(List<KeyboardMap> keyMap, float fit)
        {
            KeyMap = keyMap;
            KeyMapFit = fit;
        }

        /// <summary>Stops every headless VM; <paramref name="running"/> tells whether one was running.</summary>
        public void KillHeadless(out bool running)
        {
            running = Kill(HeadlessProcessName) > 0;
        }

        /// <summary>Stops the engine's service process, which holds the VM files open.</summary>
        public void KillAivmSvc()
        {
            Kill(ServiceProcessName);
        }

        /// <summary>Stops and removes the engine's kernel driver (needs administrator rights, as the uninstaller has).</summary>
        public void UnInstallDriver()
        {
            foreach (var args in new[] { $"stop {DriverServiceName}", $"delete {DriverServiceName}" })
            {
                try
                {
                    using var sc = Process.Start(new ProcessStartInfo("sc.exe", args) { CreateNoWindow = true, UseShellExecute = false });
                    sc.WaitForExit(30000);
                    Log.Information($"sc {args} -> {sc.ExitCode}");
                }
                catch (Exception ex)
                {
                    Log.Error(ex, $"sc {args}");
                }
            }
        }

        public string GetCurrentVMLogPath() => VMLogPath;

        public string GetBootLogPath() => BootLogPath;

        public void GetCurrentVMPath(out string path)
        {
            path = VMPath;
        }

        public int GetVirtualVersion() => VirtualVersion;

        public int GetVirtualReVersion() => VirtualReVersion;

        public string GetVMRomVersion() => VMRomVersion;

        public int GetMemorySize() => MemorySize;

        public int GetCPUCount() => CPUCount;

        public void GetGuestDisplayMode(out int cx, out int cy, out int dpi)
        {
            cx = Width;
            cy = Height;
            dpi = GuestDpi;
        }

        /// <summary>Closes the VM session: the facts are forgotten.</summary>
        public void Dispose()
        {
            Initialize = false;
            VMPath = VMLogPath = BootLogPath = VMRomVersion = "";
            VirtualVersion = VirtualReVersion = MemorySize = CPUCount = Width = Height = GuestDpi = 0;
        }

        /// <summary>Kills the processes of that name and waits for them; returns how many there were.</summary>
        private static int Kill(string name)
        {
            var processes = Process.GetProcessesByName(name);
            foreach (var p in processes)
            {
                try
                {
                    p.Kill(true);
                    p.WaitForExit(10000);
                }
                catch (Exception ex)
                {
                    Log.Error(ex, $"kill {name} {p.Id}");
                }
                finally
                {
                    p.Dispose();
                }
            }
            return processes.Length;
        }
    }
}
