using AivmLib.Model;
using Newtonsoft.Json;
using opaccelerlib;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace AivmLib.Tools
{
    /// <summary>
    /// Keeps the virtual-control layouts per game package and guest resolution (in ConfigFolder), reads the
    /// packages' default layouts and descriptions, tracks the keys of the controls being edited to report
    /// clashes, and builds the key map that Save(true) hands to the VM.
    /// Files: keyconfig.json (the user's layouts), default/&lt;package&gt;.json (the package's default layouts, one per
    /// resolution) and desc/&lt;package&gt;.json (its KeyBoardMouseDescriptionData list), all written by the client.
    /// </summary>
    public partial class VirtualBtnManagementHelper
    {
        public static VirtualBtnManagementHelper Instance { get; } = new VirtualBtnManagementHelper();

        private string m_ConfigFolder = Path.Combine(Directory.GetCurrentDirectory(), "vmkeyconfig");
        private List<VirtualBtnDataInfo> m_Items;
        private List<KeyboardMap> m_KeyMap = new List<KeyboardMap>();
        private float m_KeyMapFit;
        private readonly List<(object Owner, int[] Keys, VirtualBtnType Type)> m_SettingKeys = new List<(object, int[], VirtualBtnType)>();
        private int m_Modifier;

        /// <summary>
        /// Raised when keys given to a control clash with another control's: (the other control's keys, the kind
        /// of the control given them, the other control's kind).
        /// </summary>
        public event Action<int[], VirtualBtnType, VirtualBtnType> OnKeyboardConflictEvent;

        /// <summary>Where the files live; the user's layouts are read again after it changes.</summary>
        public string ConfigFolder
        {
            get => m_ConfigFolder;
            set
            {
                m_ConfigFolder = value;
                m_Items = null;
            }
        }

        private List<VirtualBtnDataInfo> Items => m_Items ??= Read<List<VirtualBtnDataInfo>>(Path.Combine(ConfigFolder, "keyconfig.json"));

        /// <summary>The user's layouts for the package at that resolution (the stored objects themselves).</summary>
        public IEnumerable<VirtualBtnDataInfo> GetCurrentUserIdDataItems(string packName, int width, int height)
        {
            return Items.Where(x => x.PackName == packName && x.Width == width && x.Height == height).ToList();
        }

        public void CurrentUnSelectAll(string packName)
        {
            foreach (var item in Items.Where(x => x.PackName == packName))
                item.IsSelected = false;
        }

        /// <summary>A new, empty and selected layout for the package and resolution, named with the first free number.</summary>
        public VirtualBtnDataInfo CreateData(string packName, int width, int height)
        {
            var names = GetCurrentUserIdDataItems(packName, width, height).Select(x => x.Name).ToHashSet();
            int n = 1;
            while (names.Contains("方案" + n)) n++;
            return new VirtualBtnDataInfo { Name = "方案" + n, PackName = packName, Width = width, Height = height, IsSelected = true };
        }

        public void AddData(VirtualBtnDataInfo info) => Items.Add(info);

        public void RemoveVMKeyConfigs(VirtualBtnDataInfo info) => Items.Remove(info);

        public List<KeyboardMap> GetVirtualBtnData(VirtualBtnDataInfo info) => info?.KeyboardData;

        /// <summary>The package's default layout for that resolution; empty when it has none.</summary>
        public List<KeyboardMap> GetDefaultVirtualBtnData(string packName, int width, int height)
        {
            var layouts = Read<List<VirtualBtnDataInfo>>(Path.Combine(ConfigFolder, "default", packName + ".json"));
            return layouts.FirstOrDefault(x => x.Width == width && x.Height == height)?.KeyboardData ?? new List<KeyboardMap>();
        }

        /// <summary>The package's description of each kind of control it describes.</summary>
        public Dictionary<VirtualBtnType, KeyBoardMouseDescriptionData> GetVMKeyDesc(string packName)
        {
            return Read<List<KeyBoardMouseDescriptionData>>(Path.Combine(ConfigFolder, "desc", packName + ".json"))
                .GroupBy(x => x.Type).ToDictionary(g => g.Key, g => g.First());
        }

        /// <summary>
        /// Writes the user's layouts. With applyKeyMap the key map last built by SetVirtualKeyMap also goes to the
        /// VM; without it (a layout was deleted or renamed) the VM keeps the keys it has.
        /// </summary>
        public void Save(bool applyKeyMap)
        {
            Directory.CreateDirectory(ConfigFolder);
            File.WriteAllText(Path.Combine(ConfigFolder, "keyconfig.json"), SerializationHelper.GetSerialization(Items, Formatting.Indented));
            if (applyKeyMap)
                AivmHelper.Instance.SetKeyMap(m_KeyMap, m_KeyMapFit);
        }

        /// <summary>
        /// Builds the key map for the VM from a layout: entries without a touch point or without keys are left out,
        /// and of entries whose keys clash the first is kept. fit is the VM window's pixels per guest pixel.
        /// </summary>
        public void SetVirtualKeyMap(List<KeyboardMap> maps, float fit)
        {
            var keyMap = new List<KeyboardMap>();
            foreach (var map in maps ?? new List<KeyboardMap>())
            {
                if (map?.Data == null || map.Data.Length < 2 || !Bindings(map.Keys, map.Type).Any()) continue;
                if (keyMap.Any(x => IsClash(map.Keys, map.Type, x.Keys, x.Type))) continue;
                keyMap.Add(map);
            }
            m_KeyMap = keyMap;
            m_KeyMapFit = fit;
        }

        /// <summary>
        /// Registers the keys of a control on the editor's canvas. Each other control whose keys clash is reported
        /// through OnKeyboardConflictEvent, so the editor can remove it; true when a clash is left afterwards (IsKeyConflict).
        /// </summary>
        public bool SetSettingKeys(object owner, int[] keys, VirtualBtnType type)
        {
            RemoveSettingKeys(owner);
            foreach (var other in m_SettingKeys.Where(x => IsClash(keys, type, x.Keys, x.Type)).ToList())
                OnKeyboardConflictEvent?.Invoke(other.Keys, type, other.Type);
            m_SettingKeys.Add((owner, keys, type));
            return IsKeyConflict(owner);
        }

        /// <summary>Whether the control's keys clash with those of a control registered before it (a save leaves it out).</summary>
        public bool IsKeyConflict(object owner)
        {
            int i = m_SettingKeys.FindIndex(x => x.Owner == owner);
            return m_SettingKeys.Take(i).Any(x => IsClash(m_SettingKeys[i].Keys, m_SettingKeys[i].Type, x.Keys, x.Type));
        }

        /// <summary>
        /// The key a selected control takes when vk goes down (down) or up; 0 for none. A modifier pressed alone is
        /// taken when it is released, and only if no other key went down before that.
        /// </summary>
        public int KeyTaken(int vk, bool down)
        {
            bool taken = down ? !IsModifier(vk) : vk == m_Modifier;
            m_Modifier = down && !taken ? vk : 0;
            return taken ? vk : 0;
        }

        /// <summary>Ctrl, Shift or Alt, either side.</summary>
        public static bool IsModifier(int vk) => (vk >= 0x10 && vk <= 0x12) || (vk >= 0xA0 && vk <= 0xA5);

        public void RemoveSettingKeys(object owner) => m_SettingKeys.RemoveAll(x => x.Owner == owner);

        public void ClearSettingKeys() => m_SettingKeys.Clear();

        /// <summary>Whether a control on the canvas already holds these keys (taken as one combination).</summary>
        public bool IsConflict(int[] keys) => m_SettingKeys.Any(x => IsClash(keys, VirtualBtnType.Customize, x.Keys, x.Type));

        /// <summary>
        /// Two controls' keys clash when one of their bindings is the same set of keys. A binding is the whole
        /// combination, but each of the direction pad's keys is a binding of its own.
        /// </summary>
        public static bool IsClash(int[] keys, VirtualBtnType type, int[] otherKeys, VirtualBtnType otherType)
        {
            return Bindings(keys, type).Any(b => Bindings(otherKeys, otherType).Any(o => o.SetEquals(b)));
        }

        private static IEnumerable<HashSet<int>> Bindings(int[] keys, VirtualBtnType type)
        {
            var set = (keys ?? Array.Empty<int>()).Where(k => k != 0);
            return type == VirtualBtnType.Direction ? set.Select(k => new HashSet<int> { k }) : set.Any() ? new[] { set.ToHashSet() } : Enumerable.Empty<HashSet<int>>();
        }

        /// <summary>
        /// A guest pixel as a fraction of the VM window's picture, which shows the guest screen turned clockwise
        /// by rotation degrees.
        /// </summary>
        public static (double X, double Y) GuestToView(double x, double y, int rotation, double width, double height)
        {
            double fx = x / width, fy = y / height;
            return ((rotation % 360 + 360) % 360) switch
            {
                90 => (1 - fy, fx),
                180 => (1 - fx, 1 - fy),
                270 => (fy, 1 - fx),
                _ => (fx, fy),
            };
        }

        /// <summary>The inverse of GuestToView.</summary>
        public static (double X, double Y) ViewToGuest(double fx, double fy, int rotation, double width, double height)
        {
            var (x, y) = ((rotation % 360 + 360) % 360) switch
            {
                90 => (fy, 1 - fx),
                180 => (1 - fx, 1 - fy),
                270 => (1 - fy, fx),
                _ => (fx, fy),
            };
            return (x * width, y * height);
        }

        private static T Read<T>(string path) where T : new()
        {
            return File.Exists(path) ? SerializationHelper.ScriptDeserialize<T>(File.ReadAllText(path)) ?? new T() : new T();
        }
    }
}
