/*
 * Maps each scene identifier to the Unity scene name to load, plus its zone, attached scenes and
 * two remembered scenes, all held in one static dictionary. Get falls back to the menu entry for
 * any identifier missing from the table. GetName reverses the mapping by scanning the enum values
 * for a matching scene name. GetNextName steps to the following enum value, so the declaration
 * order of Name is part of the behavior.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Instances do not change after construction: every field is private and is set only in the
/// constructors.
/// </summary>
public class ScenePty
{
    /// <summary>
    /// Values are implicit and sequential, as the trailing comments record, so inserting or
    /// reordering entries shifts every later number and changes what GetNextName returns; for
    /// example CANYON_PART_1 (5) + 1 is CANYON_PART_1_TRANSITION (6).
    /// </summary>
    public enum Name
    {
        MENU,                            //0

        SECRET_PATH,                     //1
        SECRET_PATH_TRANSITION,          //2

        HUB,                             //3

        CANYON_TRANSITION,               //4
    
        CANYON_PART_1,                   //5
        CANYON_PART_1_TRANSITION,        //6

        CANYON_PART_2,                   //7
        CANYON_PART_2_TRANSITION,        //8

        CANYON_PART_3,                   //9

        CANYON_PART_3_TRANSITION,        //10


        CANYON_PART_4,                   //11

        CANYON_PART_4_TRANSITION,        //12

        CANYON_PART_5,                   //13

        CANYON_PART_5_TRANSITION,        //14

        CANYON_PART_6,                   //15

        CANYON_RIDE_TRANSITION,          //16

        TRAIN_TRANSITION,                //17

        TRAIN_PART_1,                    //18
        TRAIN_PART_1_TRANSITION,         //19

        TRAIN_PART_2,                   //20
        TRAIN_PART_2_TRANSITION,        //21

        TRAIN_PART_3,                   //22
        TRAIN_PART_3_TRANSITION,        //23

        TRAIN_PART_4,                   //24
        TRAIN_PART_4_TRANSITION,        //25

        TRAIN_PART_5,                   //26
        TRAIN_PART_5_TRANSITION,        //27

        TRAIN_PART_6,                   //28


        TRAIN_RIDE_TRANSITION,          //29
            

        RIVER_TRANSITION,               //30

        RIVER_PART_1,                   //31
        RIVER_PART_1_TRANSITION,        //32

        RIVER_PART_2,                   //33
        RIVER_PART_2_TRANSITION,        //34

        RIVER_PART_3,                   //35
        RIVER_PART_3_TRANSITION,        //36

        RIVER_PART_4,                   //37
        RIVER_PART_4_TRANSITION,        //38

        RIVER_PART_5,                   //39
        RIVER_PART_5_TRANSITION,        //40

        RIVER_PART_6,                   //41
        RIVER_RIDE_TRANSITION,          //42


        HEART_TRANSITION,               //43

        HEART_PART_1,                   //44
        HEART_PART_1_TRANSITION,        //45

        HEART_PART_2,                   //46
        HEART_PART_2_TRANSITION,        //47

        HEART_PART_3,                   //48
        HEART_PART_3_TRANSITION,        //49

        HEART_PART_4,                   //50
        HEART_PART_4_TRANSITION,        //51

        HEART_PART_5,                   //52
        HEART_PART_5_TRANSITION,        //53

        HEART_PART_6,                   //54
        HEART_RIDE_TRANSITION,          //55


        HEART_PART_7,                   //56
        HEART_PART_8,                   //57

        ENDING,     //58
        ENDING_DEMO,//59

        FARM,         //60

        EMPTY,              //61

        MEMORIAL_WARNING,    //62

        /// <summary>
        /// Carries no number comment but continues the sequence as 63, with CREDITS at 64.
        /// </summary>
        TITLE_TRANSITION_END,

        CREDITS,
    };

    /// <summary>
    /// NONE is the first value and so the default, which every entry made with the two-argument
    /// constructor ends up with.
    /// </summary>
    public enum Zone
    {
        NONE,
        SECRET_PATH,
        CANYON,
        TRAIN,
        RIVER,
        HEART,
    };

    /// <summary>
    /// Scene name passed on for loading, and the string GetName matches against.
    /// </summary>
    private string levelToLoad;
    /// <summary>
    /// Both remembered scenes start as EMPTY and stay so unless a zone constructor sets them.
    /// </summary>
    private Name sceneInMemory = Name.EMPTY;
    private Name rideSceneInMemory = Name.EMPTY;
    /// <summary>
    /// Stays null for entries built with the two-argument constructor, and is passed null for FARM
    /// and TITLE_TRANSITION_END.
    /// </summary>
    private Name[] attachedScenes;
    /// <summary>
    /// Set only by the two-argument constructor; the other constructors leave it false.
    /// </summary>
    private bool ridingLevel;
    /// <summary>
    /// Zone.NONE for HUB, FARM and TITLE_TRANSITION_END as well as every two-argument entry.
    /// </summary>
    private Zone zone;
    /// <summary>
    /// Used for entries that carry only a scene name and a riding flag, such as the transitions;
    /// only the four ride transitions pass true.
    /// </summary>
    public ScenePty(string levelToLoad, bool ridingLevel = false)
    {
        this.levelToLoad = levelToLoad;
        this.ridingLevel = ridingLevel;
    }

    /// <summary>
    /// Chains to the five-argument form with EMPTY as the ride scene, so entries such as
    /// CANYON_PART_1 report EMPTY from GetRideSceneInMemory.
    /// </summary>
    public ScenePty(string levelToLoad, Zone zone, Name[] attachedScenes, Name sceneInMemory):this(levelToLoad, zone, attachedScenes, sceneInMemory, Name.EMPTY)
    {
    }

    /// <summary>
    /// Keeps the passed array itself, so later changes to it show through GetAttachedScenes.
    /// </summary>
    public ScenePty(string levelToLoad, Zone zone, Name[] attachedScenes, Name sceneInMemory, Name rideSceneInMemory)
    {
        this.levelToLoad = levelToLoad;
        this.zone = zone;
        this.attachedScenes = attachedScenes;
        this.sceneInMemory = sceneInMemory;
        this.rideSceneInMemory = rideSceneInMemory;
    }

    /// <summary>
    /// The setter replaces the whole table, after which Get and GetName see only the new
    /// dictionary; a table lacking MENU makes Get throw for any missing name.
    /// </summary>
    public static Dictionary<Name, ScenePty> List { get { return list; } set { list = value; } }

    public string GetLevelToLoad() { return this.levelToLoad; }

    public bool IsRidingLevel() { return this.ridingLevel; }

    /// <summary>
    /// For HEART_PART_7 and HEART_PART_8 this is EMPTY, while their ride scenes are HEART_PART_4
    /// and HEART_PART_1.
    /// </summary>
    public Name GetSceneInMemory() { return this.sceneInMemory; }
    public Name GetRideSceneInMemory() { return this.rideSceneInMemory; }

    /// <summary>
    /// May return null, as for FARM, TITLE_TRANSITION_END and every two-argument entry; callers
    /// must check before iterating.
    /// </summary>
    public Name[] GetAttachedScenes() { return this.attachedScenes; }

    public Zone GetZone() { return this.zone; }

    /// <summary>
    /// Holds one entry for each Name value. The third argument lists attached scenes, the fourth is
    /// sceneInMemory and an optional fifth is rideSceneInMemory; for example, CANYON_PART_3 keeps
    /// CANYON_PART_4 and CANYON_PART_1. FARM and TITLE_TRANSITION_END name each other as their
    /// remembered scene.
    /// </summary>
    private static Dictionary<Name, ScenePty> list = new Dictionary<Name, ScenePty>()
    {
        {Name.MENU, new ScenePty("menu", false) },
        {Name.SECRET_PATH, new ScenePty("0_secret_path_part_1", Zone.SECRET_PATH, new Name[]{Name.SECRET_PATH_TRANSITION}, Name.HUB)},
        {Name.SECRET_PATH_TRANSITION, new ScenePty("1_transition_secret_path", false) },
        {Name.HUB, new ScenePty("1_hub", Zone.NONE, new Name[]{Name.SECRET_PATH_TRANSITION, Name.CANYON_TRANSITION, Name.TRAIN_TRANSITION, Name.RIVER_TRANSITION, Name.HEART_TRANSITION, Name.RIVER_RIDE_TRANSITION}, Name.EMPTY) },
        {Name.CANYON_TRANSITION, new ScenePty("1_transition_canyon", false) },
        {Name.CANYON_PART_1, new ScenePty("2_canyon_part1", Zone.CANYON, new Name[]{Name.HUB, Name.CANYON_TRANSITION, Name.CANYON_PART_1_TRANSITION, Name.CANYON_RIDE_TRANSITION}, Name.CANYON_PART_2)},
        {Name.CANYON_PART_1_TRANSITION, new ScenePty("2_canyon_part1_transition", false) },
        {Name.CANYON_PART_2, new ScenePty("2_canyon_part2", Zone.CANYON,new Name[]{Name.CANYON_PART_1_TRANSITION, Name.CANYON_PART_2_TRANSITION}, Name.CANYON_PART_3)},
        {Name.CANYON_PART_2_TRANSITION, new ScenePty("2_canyon_part2_transition", false) },
        {Name.CANYON_PART_3, new ScenePty("2_canyon_part3", Zone.CANYON, new Name[]{Name.CANYON_PART_2_TRANSITION, Name.CANYON_PART_3_TRANSITION, Name.CANYON_RIDE_TRANSITION}, Name.CANYON_PART_4, Name.CANYON_PART_1)},
        {Name.CANYON_PART_3_TRANSITION, new ScenePty("2_canyon_part3_transition", false) },
        {Name.CANYON_PART_4, new ScenePty("2_canyon_part4", Zone.CANYON, new Name[]{Name.CANYON_PART_3_TRANSITION, Name.CANYON_PART_4_TRANSITION}, Name.CANYON_PART_5)},
        {Name.CANYON_PART_4_TRANSITION, new ScenePty("2_canyon_part4_transition", false) },
        {Name.CANYON_PART_5, new ScenePty("2_canyon_part5", Zone.CANYON, new Name[]{ Name.CANYON_PART_4_TRANSITION, Name.CANYON_PART_5_TRANSITION, Name.CANYON_RIDE_TRANSITION }, Name.CANYON_PART_6, Name.CANYON_PART_3) },
        {Name.CANYON_PART_5_TRANSITION, new ScenePty("2_canyon_part5_transition", false) },
        {Name.CANYON_PART_6, new ScenePty("2_canyon_part6", Zone.CANYON, new Name[]{ Name.CANYON_PART_5_TRANSITION, Name.CANYON_RIDE_TRANSITION }, Name.CANYON_PART_5, Name.CANYON_PART_5) },
        {Name.CANYON_RIDE_TRANSITION, new ScenePty("2_canyon_ride_transition", true) },
        {Name.TRAIN_TRANSITION, new ScenePty("1_transition_train", false) },
        {Name.TRAIN_PART_1, new ScenePty("3_train_part1", Zone.TRAIN, new Name[]{ Name.HUB, Name.TRAIN_TRANSITION, Name.TRAIN_PART_1_TRANSITION, Name.TRAIN_RIDE_TRANSITION }, Name.TRAIN_PART_2) },
        {Name.TRAIN_PART_1_TRANSITION, new ScenePty("3_train_part1_transition", false) },
        {Name.TRAIN_PART_2, new ScenePty("3_train_part2", Zone.TRAIN, new Name[]{ Name.TRAIN_PART_1_TRANSITION, Name.TRAIN_PART_2_TRANSITION, Name.TRAIN_RIDE_TRANSITION }, Name.TRAIN_PART_3, Name.TRAIN_PART_1) },
        {Name.TRAIN_PART_2_TRANSITION, new ScenePty("3_train_part2_transition", false) },
        {Name.TRAIN_PART_3, new ScenePty("3_train_part3", Zone.TRAIN, new Name[] { Name.TRAIN_PART_2_TRANSITION, Name.TRAIN_PART_3_TRANSITION, Name.TRAIN_RIDE_TRANSITION }, Name.TRAIN_PART_4, Name.TRAIN_PART_2) },
        {Name.TRAIN_PART_3_TRANSITION, new ScenePty("3_train_part3_transition", false) },
        {Name.TRAIN_PART_4, new ScenePty("3_train_part4", Zone.TRAIN, new Name[] { Name.TRAIN_PART_3_TRANSITION, Name.TRAIN_PART_4_TRANSITION }, Name.TRAIN_PART_5) },
        {Name.TRAIN_PART_4_TRANSITION, new ScenePty("3_train_part4_transition", false) },
        {Name.TRAIN_PART_5, new ScenePty("3_train_part5", Zone.TRAIN, new Name[] { Name.TRAIN_PART_4_TRANSITION, Name.TRAIN_PART_5_TRANSITION }, Name.TRAIN_PART_6) },
        {Name.TRAIN_PART_5_TRANSITION, new ScenePty("3_train_part5_transition", false) },
        {Name.TRAIN_PART_6, new ScenePty("3_train_part6", Zone.TRAIN, new Name[] { Name.TRAIN_PART_5_TRANSITION, Name.TRAIN_RIDE_TRANSITION}, Name.TRAIN_PART_3, Name.TRAIN_PART_3) },
        {Name.TRAIN_RIDE_TRANSITION, new ScenePty("3_train_ride_transition", true) },
        {Name.RIVER_TRANSITION, new ScenePty("1_transition_river", false) },
        {Name.RIVER_PART_1, new ScenePty("4_river_part1", Zone.RIVER, new Name[]{ Name.HUB, Name.RIVER_TRANSITION, Name.RIVER_PART_1_TRANSITION }, Name.RIVER_PART_2) },
        {Name.RIVER_PART_1_TRANSITION, new ScenePty("4_river_part1_transition", false) },
        {Name.RIVER_PART_2, new ScenePty("4_river_part2", Zone.RIVER, new Name[] { Name.RIVER_PART_1_TRANSITION, Name.RIVER_PART_2_TRANSITION }, Name.RIVER_PART_3) },
        {Name.RIVER_PART_2_TRANSITION, new ScenePty("4_river_part2_transition", false) },
        {Name.RIVER_PART_3, new ScenePty("4_river_part3", Zone.RIVER, new Name[] { Name.RIVER_PART_2_TRANSITION, Name.RIVER_PART_3_TRANSITION }, Name.RIVER_PART_4) },
        {Name.RIVER_PART_3_TRANSITION, new ScenePty("4_river_part3_transition", false) },
        {Name.RIVER_PART_4, new ScenePty("4_river_part4", Zone.RIVER, new Name[] { Name.RIVER_PART_3_TRANSITION, Name.RIVER_PART_4_TRANSITION }, Name.RIVER_PART_5) },
        {Name.RIVER_PART_4_TRANSITION, new ScenePty("4_river_part4_transition", false) },
        {Name.RIVER_PART_5, new ScenePty("4_river_part5", Zone.RIVER, new Name[] { Name.RIVER_PART_4_TRANSITION, Name.RIVER_PART_5_TRANSITION }, Name.RIVER_PART_6) },
        {Name.RIVER_PART_5_TRANSITION, new ScenePty("4_river_part5_transition", false) },
        {Name.RIVER_PART_6, new ScenePty("4_river_part6", Zone.RIVER, new Name[] { Name.RIVER_PART_5_TRANSITION, Name.RIVER_RIDE_TRANSITION },Name.HUB, Name.HUB) },
        {Name.RIVER_RIDE_TRANSITION, new ScenePty("4_river_ride_transition", true) },
        {Name.HEART_TRANSITION, new ScenePty("1_transition_heart", false) },
        {Name.HEART_PART_1, new ScenePty("5_heart_part1", Zone.HEART, new Name[]{ Name.HUB, Name.HEART_TRANSITION, Name.HEART_PART_1_TRANSITION, Name.HEART_RIDE_TRANSITION }, Name.HEART_PART_2) },
        {Name.HEART_PART_1_TRANSITION, new ScenePty("5_heart_part1_transition", false) },
        {Name.HEART_PART_2, new ScenePty("5_heart_part2", Zone.HEART, new Name[]{ Name.HEART_PART_1_TRANSITION, Name.HEART_PART_2_TRANSITION }, Name.HEART_PART_3) },
        {Name.HEART_PART_2_TRANSITION, new ScenePty("5_heart_part2_transition", false) },
        {Name.HEART_PART_3, new ScenePty("5_heart_part3", Zone.HEART, new Name[]{ Name.HEART_PART_2_TRANSITION, Name.HEART_PART_3_TRANSITION }, Name.HEART_PART_4) },
        {Name.HEART_PART_3_TRANSITION, new ScenePty("5_heart_part3_transition", false) },
        {Name.HEART_PART_4, new ScenePty("5_heart_part4", Zone.HEART, new Name[]{ Name.HEART_PART_3_TRANSITION, Name.HEART_PART_4_TRANSITION, Name.HEART_RIDE_TRANSITION }, Name.HEART_PART_5, Name.HEART_PART_8) },
        {Name.HEART_PART_4_TRANSITION, new ScenePty("5_heart_part4_transition", false) },
        {Name.HEART_PART_5, new ScenePty("5_heart_part5", Zone.HEART, new Name[]{ Name.HEART_PART_4_TRANSITION, Name.HEART_PART_5_TRANSITION }, Name.HEART_PART_6) },
        {Name.HEART_PART_5_TRANSITION, new ScenePty("5_heart_part5_transition", false) },
        {Name.HEART_PART_6, new ScenePty("5_heart_part6", Zone.HEART, new Name[]{ Name.HEART_PART_5_TRANSITION, Name.HEART_RIDE_TRANSITION }, Name.HEART_PART_7, Name.HEART_PART_7) },
        {Name.HEART_RIDE_TRANSITION, new ScenePty("5_heart_ride_transition", true) },
        {Name.HEART_PART_7, new ScenePty("5_heart_part7", Zone.HEART, new Name[] { Name.HEART_RIDE_TRANSITION}, Name.EMPTY,Name.HEART_PART_4) },
        {Name.HEART_PART_8, new ScenePty("5_heart_part8", Zone.HEART, new Name[] { Name.HEART_RIDE_TRANSITION}, Name.EMPTY,Name.HEART_PART_1) },
        {Name.ENDING, new ScenePty("ending", false) },
        {Name.ENDING_DEMO, new ScenePty("ending_demo", false) },
        {Name.FARM, new ScenePty("6_farm", Zone.NONE, null, Name.TITLE_TRANSITION_END) },
        {Name.EMPTY, new ScenePty(string.Empty,false) },
        {Name.MEMORIAL_WARNING, new ScenePty("7_memorial_warning",false) },
        {Name.TITLE_TRANSITION_END, new ScenePty("7_title_transition_end", Zone.NONE, null, Name.FARM) },
        {Name.CREDITS, new ScenePty("7_credits",false) }
    };

    /// <summary>
    /// TryGetValue leaves scene null on a miss, so an unknown identifier, such as CREDITS + 1 from
    /// GetNextName, returns the MENU entry rather than failing.
    /// </summary>
    public static ScenePty Get(Name name)
    {
        ScenePty scene;
        list.TryGetValue(name, out scene);

        if (scene == null) return list[Name.MENU];

        return scene;
    }

    /// <summary>
    /// True for all other values, including EMPTY, the transition scenes and MEMORIAL_WARNING.
    /// </summary>
    public static bool IsIngameLevel(Name name) { return name != Name.MENU && name != Name.ENDING && name != Name.ENDING_DEMO && name != Name.CREDITS; }
    public static bool IsMainMenuLevel(Name name) { return name == Name.MENU; }

    /// <summary>
    /// Unmatched names resolve to MENU in GetName, so this returns the MENU entry for them.
    /// </summary>
    public static ScenePty Get(string level) { return Get(GetName(level)); }

    /// <summary>
    /// Plain enum arithmetic with no check against the defined values: RIVER_PART_6 (41) gives
    /// RIVER_RIDE_TRANSITION (42), and CREDITS gives an undefined value.
    /// </summary>
    public static Name GetNextName(Name name) { return name + 1; }

    /// <summary>
    /// Linear scan in enum order that returns the first value whose scene name matches by ordinal,
    /// case-sensitive equality; in the current table each scene name appears once.
    /// </summary>
    public static Name GetName(string level)
    {
        // Enum.GetValues returns values sorted by their numeric value, which here matches
        // declaration order.
        Name[] names = (Name[])Enum.GetValues(typeof(Name));
        for (int i = 0; i < names.Length; i++)
        {
            // Each check goes through Get, so a value missing from the table is compared using the
            // MENU entry's scene name.
            if (Get(names[i]).GetLevelToLoad().Equals(level))
            {
                return names[i];
            }
        }
        // Reached when no entry's scene name equals level, for example a name that differs only in
        // letter case.
        return Name.MENU;
    }
}
