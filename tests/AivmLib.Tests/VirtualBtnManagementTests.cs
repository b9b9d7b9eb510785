using AivmLib;
using AivmLib.Model;
using AivmLib.Tools;

namespace AivmLib.Tests;

// One class: the helper and AivmHelper are singletons, so these run one after another.
public class VirtualBtnManagementTests : IDisposable
{
    /// <summary>
    /// A new folder for each test instance, so no saved file from one test is seen by another.
    /// Dispose deletes it.
    /// </summary>
    private readonly string m_Folder = Path.Combine(Path.GetTempPath(), "aivm-" + Guid.NewGuid().ToString("N"));
    private readonly VirtualBtnManagementHelper m_Helper = VirtualBtnManagementHelper.Instance;

    public VirtualBtnManagementTests()
    {
        // The helper is a shared singleton: point it at this test's folder and drop keys left by
        // an earlier test.
        m_Helper.ConfigFolder = m_Folder;
        m_Helper.ClearSettingKeys();
    }

    public void Dispose()
    {
        if (Directory.Exists(m_Folder)) Directory.Delete(m_Folder, true);
    }

    private static KeyboardMap Map(VirtualBtnType type, int[] keys, params double[] data) => new KeyboardMap { Type = type, Keys = keys, Data = data };

    // The window's Add (unselect the package's layouts, create, add), Save, Delete and its next Load.
    [Fact]
    public void Layouts_are_kept_per_package_and_resolution_and_survive_a_reload()
    {
        m_Helper.AddData(m_Helper.CreateData("com.a", 1280, 720));
        // Unselecting first leaves only the next added layout selected for this package.
        m_Helper.CurrentUnSelectAll("com.a");
        // Names are counted per package and resolution. This is the second for com.a at 1280x720,
        // while the 1920x1080 and com.b layouts start their own count.
        var second = m_Helper.CreateData("com.a", 1280, 720);
        second.KeyboardData.Add(Map(VirtualBtnType.Skill, new[] { 0x51 }, 100, 200));
        m_Helper.AddData(second);
        m_Helper.AddData(m_Helper.CreateData("com.a", 1920, 1080));
        m_Helper.AddData(m_Helper.CreateData("com.b", 1280, 720));
        m_Helper.Save(false);

        // Setting the folder again loads from disk, so the asserts below read what Save wrote.
        m_Helper.ConfigFolder = m_Folder;
        var items = m_Helper.GetCurrentUserIdDataItems("com.a", 1280, 720).ToList();
        Assert.Equal(new[] { "方案1", "方案2" }, items.Select(x => x.Name));
        Assert.Equal("方案2", items.Single(x => x.IsSelected).Name);
        var skill = Assert.Single(m_Helper.GetVirtualBtnData(items[1]));
        Assert.Equal((VirtualBtnType.Skill, 0x51, 200d), (skill.Type, skill.Keys[0], skill.Data[1]));
        // A package's only layout is selected without any unselect call.
        Assert.True(m_Helper.GetCurrentUserIdDataItems("com.b", 1280, 720).Single().IsSelected);

        m_Helper.RemoveVMKeyConfigs(items[0]);
        m_Helper.Save(false);
        m_Helper.ConfigFolder = m_Folder;
        Assert.Equal("方案2", m_Helper.GetCurrentUserIdDataItems("com.a", 1280, 720).Single().Name);
        // The name takes the lowest free number: with only the second name left, the next layout
        // gets the first one again.
        Assert.Equal("方案1", m_Helper.CreateData("com.a", 1280, 720).Name);
    }

    // Save and Quit: ClearSettingKeys, SetVirtualKeyMap, Save(true); Delete saves with false.
    [Fact]
    public void Save_true_hands_the_built_key_map_to_the_VM()
    {
        var direction = Map(VirtualBtnType.Direction, new[] { 0x57, 0x41, 0x53, 0x44 }, 200, 500, 80);
        var fire = Map(VirtualBtnType.MouseTrigger, new[] { 1 }, 1100, 500);
        var maps = new List<KeyboardMap>
        {
            direction,
            Map(VirtualBtnType.Customize, new[] { 0x41 }, 10, 10),
            Map(VirtualBtnType.Customize, new[] { 0x11, 0x41 }, 20, 20),
            new KeyboardMap { Type = VirtualBtnType.Skill, Keys = new[] { 0x45 } },
            Map(VirtualBtnType.Skill, new int[0], 30, 30),
            fire,
        };
        // Handed over: the pad, the Ctrl+A combination and the mouse trigger. Dropped: the lone A,
        // which clashes with the pad's A; the Skill with no Data; and the Skill with no keys.
        m_Helper.SetVirtualKeyMap(maps, 0.5f);
        m_Helper.Save(false);
        // Save(false) leaves the VM's map as it was.
        Assert.DoesNotContain(fire, AivmHelper.Instance.KeyMap);

        m_Helper.Save(true);
        Assert.Equal(new[] { direction, maps[2], fire }, AivmHelper.Instance.KeyMap);
        Assert.Equal(0.5f, AivmHelper.Instance.KeyMapFit);

        // A null list gives an empty map, not null.
        m_Helper.SetVirtualKeyMap(null, 1);
        m_Helper.Save(true);
        Assert.Empty(AivmHelper.Instance.KeyMap);
    }

    [Fact]
    public void Defaults_and_descriptions_come_from_the_package_files()
    {
        Directory.CreateDirectory(Path.Combine(m_Folder, "default"));
        Directory.CreateDirectory(Path.Combine(m_Folder, "desc"));
        // Defaults sit in default/<package>.json and descriptions in desc/<package>.json. Type
        // holds the enum's number: 3 is read back as MouseTrigger below.
        File.WriteAllText(Path.Combine(m_Folder, "default", "com.a.json"),
            "[{\"Width\":1920,\"Height\":1080,\"KeyboardData\":[{\"Type\":4,\"Keys\":[81],\"Data\":[1,2]}]}," +
            "{\"Width\":1280,\"Height\":720,\"KeyboardData\":[{\"Type\":3,\"Keys\":[1],\"Data\":[3,4]}]}]");
        File.WriteAllText(Path.Combine(m_Folder, "desc", "com.a.json"), "[{\"Type\":3,\"Title\":\"射击\",\"Description\":\"左键开火\"}]");

        Assert.Equal(VirtualBtnType.MouseTrigger, Assert.Single(m_Helper.GetDefaultVirtualBtnData("com.a", 1280, 720)).Type);
        // No entry for the asked resolution gives an empty list, not another resolution's layout.
        Assert.Empty(m_Helper.GetDefaultVirtualBtnData("com.a", 800, 600));
        // A package with no file gives empty results, not an exception.
        Assert.Empty(m_Helper.GetDefaultVirtualBtnData("com.none", 1280, 720));
        Assert.Equal("射击", m_Helper.GetVMKeyDesc("com.a")[VirtualBtnType.MouseTrigger].Title);
        Assert.Empty(m_Helper.GetVMKeyDesc("com.none"));
    }

    // A control given keys reports the other controls holding them; the editor removes those it handles.
    [Fact]
    public void Key_clashes_are_reported_and_a_clash_left_marks_the_control()
    {
        // Plain objects stand in for controls; only their identity matters.
        object pad = new(), skill = new(), line = new(), custom = new();
        var reports = new List<(int[] Keys, VirtualBtnType Type, VirtualBtnType Other)>();
        Action<int[], VirtualBtnType, VirtualBtnType> editor = (keys, type, other) =>
        {
            reports.Add((keys, type, other));
            // Only a Skill clash is resolved by the editor. Clashes with other kinds stay and mark
            // the control.
            if (other == VirtualBtnType.Skill) m_Helper.RemoveSettingKeys(skill);
        };
        m_Helper.OnKeyboardConflictEvent += editor;
        try
        {
            Assert.False(m_Helper.SetSettingKeys(pad, new[] { 0x57, 0x41, 0x53, 0x44 }, VirtualBtnType.Direction));
            Assert.False(m_Helper.SetSettingKeys(skill, new[] { 0x51 }, VirtualBtnType.Skill));
            Assert.False(m_Helper.SetSettingKeys(line, new[] { 0x52 }, VirtualBtnType.CustomizeLine));

            // Q clashes with the Skill. The handler removes that Skill during the call, so no
            // clash is left and false is returned.
            Assert.False(m_Helper.SetSettingKeys(custom, new[] { 0x51 }, VirtualBtnType.Customize));
            Assert.Equal((0x51, VirtualBtnType.Customize, VirtualBtnType.Skill), (reports[0].Keys[0], reports[0].Type, reports[0].Other));

            // New keys replace the control's Q. R clashes with CustomizeLine, which the handler
            // leaves, so true.
            Assert.True(m_Helper.SetSettingKeys(custom, new[] { 0x52 }, VirtualBtnType.Customize));
            Assert.Equal(VirtualBtnType.CustomizeLine, reports[1].Other);

            Assert.True(m_Helper.SetSettingKeys(custom, new[] { 0x41 }, VirtualBtnType.Customize));
            // The report carries the other control's whole key set, here the pad's four keys.
            Assert.Equal(new[] { 0x57, 0x41, 0x53, 0x44 }, reports[2].Keys);
            Assert.Equal(VirtualBtnType.Direction, reports[2].Other);

            Assert.True(m_Helper.IsConflict(new[] { 0x52 }));
            m_Helper.RemoveSettingKeys(line);
            Assert.False(m_Helper.IsConflict(new[] { 0x52 }));
            m_Helper.ClearSettingKeys();
            Assert.False(m_Helper.IsConflict(new[] { 0x41 }));
        }
        finally
        {
            // The helper outlives this test, so a handler left attached would fire in later tests.
            m_Helper.OnKeyboardConflictEvent -= editor;
        }
    }

    // A selected control's key handling: Shift then Q gives it Q only, not first a lone LeftShift that would clash.
    [Fact]
    public void A_modifier_is_taken_alone_only_when_released_before_another_key()
    {
        // KeyTaken keeps state and Select is lazy. The calls run once, in this order, as
        // Assert.Equal enumerates.
        var taken = new[] { (0xA0, true), (0x51, true), (0x51, false), (0xA0, false), (0xA0, true), (0xA0, false) }
            .Select(k => m_Helper.KeyTaken(k.Item1, k.Item2));
        // 0 means nothing is taken yet. Q is taken on its press while Shift is down. Shift is
        // taken only on a release with no key pressed in between.
        Assert.Equal(new[] { 0, 0x51, 0, 0, 0, 0xA0 }, taken);
    }

    // The mark (a save leaves the control out) lasts only while the control it clashed with still holds those keys.
    [Fact]
    public void A_clash_mark_is_cleared_when_the_other_control_is_given_other_keys_or_removed()
    {
        object skill = new(), line = new();
        m_Helper.SetSettingKeys(skill, new[] { 0x51 }, VirtualBtnType.Skill);
        // Line gets Skill's Q with no handler attached, so the clash is left and line is marked.
        Assert.True(m_Helper.SetSettingKeys(line, new[] { 0x51 }, VirtualBtnType.CustomizeLine));
        m_Helper.SetSettingKeys(skill, new[] { 0x45 }, VirtualBtnType.Skill);
        // Skill moving to E clears line's mark.
        Assert.False(m_Helper.IsKeyConflict(line));

        Assert.True(m_Helper.SetSettingKeys(skill, new[] { 0x51 }, VirtualBtnType.Skill));
        // The new clash marks skill, the control just given keys, and leaves line unmarked.
        Assert.False(m_Helper.IsKeyConflict(line));
        m_Helper.RemoveSettingKeys(line);
        Assert.False(m_Helper.IsKeyConflict(skill));
    }

    [Fact]
    public void Keys_clash_as_whole_combinations_but_the_direction_pad_key_by_key()
    {
        int[] wasd = { 0x57, 0x41, 0x53, 0x44 };
        // Order in a combination does not matter: Ctrl+A equals A+Ctrl.
        Assert.True(VirtualBtnManagementHelper.IsClash(new[] { 0x11, 0x41 }, VirtualBtnType.Customize, new[] { 0x41, 0x11 }, VirtualBtnType.ContinuityClick));
        Assert.False(VirtualBtnManagementHelper.IsClash(new[] { 0x11, 0x41 }, VirtualBtnType.Customize, new[] { 0x41 }, VirtualBtnType.Skill));
        // A lone key clashes with any one of the pad's keys, while a combination such as Ctrl+S
        // does not.
        Assert.True(VirtualBtnManagementHelper.IsClash(new[] { 0x53 }, VirtualBtnType.Skill, wasd, VirtualBtnType.Direction));
        Assert.False(VirtualBtnManagementHelper.IsClash(new[] { 0x11, 0x53 }, VirtualBtnType.Customize, wasd, VirtualBtnType.Direction));
        // Zero keys are ignored: {0,0} and {0} would match as whole sets, yet there is no clash.
        Assert.False(VirtualBtnManagementHelper.IsClash(new[] { 0, 0 }, VirtualBtnType.Direction, new[] { 0 }, VirtualBtnType.Skill));
    }

    // The controls place a saved guest point on the canvas and read it back through these.
    [Fact]
    public void Guest_points_map_onto_the_turned_window_and_back()
    {
        // 320,180 on 1280x720 is a quarter across and a quarter down. Turned 90 it shows at (0.75,
        // 0.25), and turned -90 at (0.25, 0.75).
        Assert.Equal((0.75, 0.25), VirtualBtnManagementHelper.GuestToView(320, 180, 90, 1280, 720));
        Assert.Equal((0.25, 0.75), VirtualBtnManagementHelper.GuestToView(320, 180, -90, 1280, 720));
        foreach (int rotation in new[] { 0, 90, 180, 270 })
        {
            var (fx, fy) = VirtualBtnManagementHelper.GuestToView(1000, 100, rotation, 1280, 720);
            var (x, y) = VirtualBtnManagementHelper.ViewToGuest(fx, fy, rotation, 1280, 720);
            // A round trip through both maps gives the guest point back to 6 decimals at each
            // rotation.
            Assert.Equal((1000d, 100d), (Math.Round(x, 6), Math.Round(y, 6)));
        }
    }
}
