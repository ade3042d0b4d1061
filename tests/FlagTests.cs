/*
 * Tests flag-weighted choices. A behavior list drops empty entries and picks by cumulative
 * weights, where an active flag's couple supplies a behavior's weight. Pattern groups total the
 * flagged weights of the instances that are named, weight data clones field by field, and a level
 * manager merges the global flags into its own and follows their changes. Behavior builds a
 * behavior with a default weight and, if a flag is given, one flag-and-data couple.
 */
using System.Collections.Generic;
using System.Reflection;
using Magic.NanoSystem;
using UnityEngine;
using Xunit;

public class FlagTests : World
{
    static Flag NewFlag() => ScriptableObject.CreateInstance<Flag>();

    static MicroBehavior Behavior(float weight, Flag flag = null, float flagWeight = 0)
    {
        var behavior = ScriptableObject.CreateInstance<MicroBehavior>();
        behavior.allData.defaultData.weight = weight;
        if (flag != null)
        {
            behavior.allData.couples.Add(new MicroBehavior.MicroBehaviorCouple { flag = flag, data = new MicroBehavior.MicroBehaviorData { weight = flagWeight } });
        }

        return behavior;
    }

    [Fact]
    public void ChooseBehaviorDropsNullsAndPicksByTheFlaggedCumulativeWeights()
    {
        var boost = NewFlag();
        var list = new MicroBehaviorList();
        list.allBehaviors.AddRange(new[]
        {
            null,
            new MicroBehaviorList.BehaviorAndCellPos { behavior = Behavior(2) },
            new MicroBehaviorList.BehaviorAndCellPos(),
            new MicroBehaviorList.BehaviorAndCellPos { behavior = Behavior(0, boost, 1) },
            new MicroBehaviorList.BehaviorAndCellPos { behavior = Behavior(1) },
        });

        // Reseeding before each draw makes the test's Range(0, 4) match the list's own draw over
        // the total weight 2 + 1 + 1 = 4: below 2 picks the first kept entry, below 3 the flagged
        // one, and otherwise the last.
        for (int seed = 0; seed < 20; seed++)
        {
            UnityEngine.Random.InitState(seed);
            var draw = UnityEngine.Random.Range(0f, 4f);
            UnityEngine.Random.InitState(seed);
            var chosen = list.ChooseBehavior(new List<Flag> { boost }, null);
            Assert.Same(list.allBehaviors[draw < 2 ? 0 : draw < 3 ? 1 : 2], chosen);
        }

        // Both empty entries, the null element and the one without a behavior, were removed by
        // ChooseBehavior.
        Assert.Equal(3, list.allBehaviors.Count);
        Assert.Equal(1, list.allBehaviors[1].behavior.allData.CurrentData.weight);
        list.Init();
        list.RefreshFlags(new List<Flag>());
        // With no active flag, the flagged behavior falls back to its default weight 0, so
        // choosing among it alone, or from an empty list, gives null.
        Assert.Equal(0, list.allBehaviors[1].behavior.allData.CurrentData.weight);
        Assert.Null(list.ChooseBehavior(new List<MicroBehaviorList.BehaviorAndCellPos> { list.allBehaviors[1] }, new List<Flag>(), null));
        Assert.Null(new MicroBehaviorList().ChooseBehavior(new List<Flag>(), null));
    }

    [Fact]
    public void PatternWeightsAddTheFlaggedWeightsOfListedNames()
    {
        var flag = NewFlag();
        PatternRoomData.PatternInstance Instance(string name, float weight)
        {
            var instance = new PatternRoomData.PatternInstance { name = name, microBehaviorList = new MicroBehaviorList() };
            instance.allData.defaultData.weight = weight;
            return instance;
        }

        var data = ScriptableObject.CreateInstance<PatternRoomData>();
        var group = new PatternRoomData.PatternInstanceList();
        group.list.AddRange(new[] { Instance("a", 1), Instance("b", 2.5f), Instance("c", 4) });
        group.list[1].allData.couples.Add(new GameplayPatternEditor.GameplayPatternEditorCouple { flag = flag, data = new GameplayPatternEditor.GameplayPatternEditorData { weight = 10 } });
        data.allFoundPatterns.Add(group);
        data.Init();
        Assert.Equal(2.5f, group.list[1].allData.CurrentData.weight);

        group.RefreshFlags(new List<Flag> { flag });
        var named = new List<PatternRoomData.PatternInstance> { Instance("b", 0), Instance("c", 0) };
        // named holds b and c with zero weights, so only the group's own weights count. Indices 0
        // and 1 give b's flagged 10, since a is not named; indices 1 and 2 give 10 + 4 = 14.
        Assert.Equal(10f, group.ComputeTotalWeight(new List<int> { 0, 1 }, named));
        Assert.Equal(14f, group.ComputeTotalWeight(new List<int> { 1, 2 }, named));
        group.list[1].allData.CurrentData.weight = 3;
        // Writing to CurrentData leaves the couple's data at 10, so CurrentData is not that
        // object.
        Assert.Equal(10f, group.list[1].allData.couples[0].data.weight);
    }

    [Fact]
    public void ClonesCopyEveryField()
    {
        var data = new MicroBehavior.MicroBehaviorData
        {
            checkIfAlreadyTooMuchInRoomOrLevel = true, tagToCheck = "Enemy", countLimit = 4, countLimitLevel = 9,
            checkType = MicroBehavior.MicroBehaviorData.CheckType.Both, weight = 0.5f
        };
        var copy = (MicroBehavior.MicroBehaviorData)data.Clone();
        Assert.NotSame(data, copy);
        Assert.Equal((true, "Enemy", 4, 9, MicroBehavior.MicroBehaviorData.CheckType.Both, 0.5f),
            (copy.checkIfAlreadyTooMuchInRoomOrLevel, copy.tagToCheck, copy.countLimit, copy.countLimitLevel, copy.checkType, copy.weight));
        Assert.Equal(7f, ((GameplayPatternEditor.GameplayPatternEditorData)new GameplayPatternEditor.GameplayPatternEditorData { weight = 7 }.Clone()).weight);
    }

    [Fact]
    public void ActiveFlagsMergeTheGlobalOnesAndFollowTheirChanges()
    {
        Flag own = NewFlag(), global = NewFlag(), later = NewFlag();
        var manager = content.levelManager;
        var globals = FlagCategoryList.FlagCatList.GlobalAndManagerFlags;
        globals.Clear();
        // The global list holds a duplicate, a null and a flag the manager already has; it is
        // static, so the test clears it at the end.
        globals.AddRange(new[] { global, null, own, global });
        // currentActiveFlags is private, so reflection sets it to start with own.
        typeof(DefaultNamespace.General.LevelManager).GetField("currentActiveFlags", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(manager, new List<Flag> { own });

        manager.RefreshGlobalFlags();
        // own stays first and global is added once, with the null and the repeats skipped.
        Assert.Equal(new[] { own, global }, manager.CurrentActiveFlags);

        globals.Add(later);
        // Only the change notice is raised here, yet the manager's flags gain later, so the
        // manager follows GlobalFlagsChanged.
        FlagCategoryList.GlobalFlagsChanged();
        Assert.Equal(new[] { own, global, later }, manager.CurrentActiveFlags);
        globals.Clear();
    }
}
