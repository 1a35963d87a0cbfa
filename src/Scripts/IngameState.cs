/*
 * Defines the fixed table of story states. Each State value maps to one IngameState holding the
 * player's movement limit and capacities, a preview image index, an animation cycle name, the
 * scene the hub keeps in memory, and eleven world flags. The static constructor fills the table
 * once. Get is the lookup that IngameStateManager uses, and it falls back to the START entry for
 * values with no row. GameManager reads hubMemoryScene from the current entry when ScenePty gives
 * the hub no memory scene.
 */
using System.Collections.Generic;
using UnityEngine;

public class IngameState {

    public enum PlayerCapacities { NOTHING, GRAPPLE, GRAPPLE_3, HOVER }
    public enum PlayerMoveLimit { WALK_ONLY, NO_LIMITATION }
    /// <summary>
    /// Numeric values do not follow declaration order: 0 through 25 are each used once and NONE is
    /// -1, so a member's position says nothing about its number. A new member needs an unused
    /// number and a row in the static constructor, or Get will return the START entry for it.
    /// </summary>
    public enum State {
        NONE = -1, START = 0, START_SEARCH_PAPY = 15, SECRET_PATH_START = 1, SECRET_PATH_ESCAPE = 2, SECRET_PATH_GRAPPLE = 3, FOUND_DIA = 4,
        DIA_GRAPPLE_3 = 5, CANYON_ENERGY_RESTORED = 6, DIA_RAILS_IN_PLACE = 7, DIA_READY_FOR_HOVER = 22, DIA_HOVER = 8, TRAIN_READY = 9,
        DIA_RIVER_DOOR = 10, RIVER_TRAIN_DOOR_READY = 11, DIA_READY_GO_INSIDE = 23, HEART_GO_INSIDE = 12, HEART_INSIDE = 17, HEART_INSIDE_MINOS_ROOM = 20, HEART_INSIDE_INFECTED = 18,  HEART_MINOS_DESTROYED = 13, HEART_MINOS_DESTROYED_LEAVING = 21, HEART_MINOS_DESTROYED_LEAVING_DONE = 25, FINAL_CINEMATIC_LEAVING = 14, FINAL_CINEMATIC_LEAVING_DIA = 19, BACK_TO_FARM = 16, SECRET_PATH_GRAPPLE_DAY = 24
    }
    /// <summary>
    /// Filled only by the static constructor; keys are unique because Dictionary.Add throws on a
    /// repeated key, which would make the type fail to initialise.
    /// </summary>
    public static Dictionary<State, IngameState> list;

    public PlayerMoveLimit playerMoveLimit;
    public PlayerCapacities playerCapacities;
    public int imgPreviewIndex;
    public string animCycleName;
    /// <summary>
    /// Read by GameManager.SetGameScenes as the hub's memory scene when ScenePty gives none for the
    /// hub.
    /// </summary>
    public ScenePty.Name hubMemoryScene;

    public bool liftDown;
    public bool canyonDoorReady;
    public bool energyRestored;
    public bool railsReady;
    public bool trainDoorReady;
    public bool trainReady;
    public bool riverDoorReady;
    public bool trainDoorOpened;
    public bool trainInHeart;
    public bool infected;
    public bool minosDestroyed;

    /// <summary>
    /// Arguments are positional and the flags all share one type, so a column swap in the table
    /// still compiles. The flag order is liftDown, canyonDoorReady, energyRestored, railsReady,
    /// trainDoorReady, trainReady, riverDoorReady, trainDoorOpened, trainInHeart, infected,
    /// minosDestroyed.
    /// </summary>
    public IngameState(PlayerMoveLimit playerMoveLimit, PlayerCapacities playerCapacities, int imgPreviewIndex, string animCycleName, ScenePty.Name hubMemoryScene, 
        bool liftDown, bool canyonDoorReady, bool energyRestored, bool railsReady, bool trainDoorReady, 
        bool trainReady, bool riverDoorReady, bool trainDoorOpened, bool trainInHeart, bool infected, bool minosDestroyed
        ) {

        this.liftDown = liftDown;
        this.canyonDoorReady = canyonDoorReady;
        this.playerMoveLimit = playerMoveLimit;
        this.playerCapacities = playerCapacities;
        this.imgPreviewIndex = imgPreviewIndex;
        this.animCycleName = animCycleName;
        this.hubMemoryScene = hubMemoryScene;
        this.energyRestored = energyRestored;
        this.railsReady = railsReady;
        this.trainDoorReady = trainDoorReady;
        this.trainReady = trainReady;
        this.riverDoorReady = riverDoorReady;
        this.trainDoorOpened = trainDoorOpened;
        this.trainInHeart = trainInHeart;
        this.infected = infected;
        this.minosDestroyed = minosDestroyed;
    }

    public static IngameState Get(State name) {
        IngameState state;
        // TryGetValue leaves state null for a missing key, so NONE or any undefined cast number
        // returns the START entry instead of throwing.
        list.TryGetValue(name, out state); if (state == null) return list[State.START];
        return state;
    }

    static IngameState() {
        // Every State except NONE gets exactly one row, 26 in all. Entries are shared objects, so
        // changing a field on a returned entry changes it for every later Get.
        list = new Dictionary<State, IngameState>();

        // Columns: move limit, capacities, preview index, animation cycle name and hub memory
        // scene, then the eleven flags in constructor order.
        list.Add(State.START                                   , new IngameState(PlayerMoveLimit.WALK_ONLY,    PlayerCapacities.NOTHING,   1,  "Cycle ID_02_01 A", ScenePty.Name.SECRET_PATH,  false, false, false,    false,  false,  false,  false,  false,  false, false, false));
        // Differs from START only in liftDown being true.
        list.Add(State.START_SEARCH_PAPY                       , new IngameState(PlayerMoveLimit.WALK_ONLY,    PlayerCapacities.NOTHING,   1,  "Cycle ID_02_01 A", ScenePty.Name.SECRET_PATH,  true,  false, false,    false,  false,  false,  false,  false,  false, false, false));
        list.Add(State.SECRET_PATH_START                       , new IngameState(PlayerMoveLimit.WALK_ONLY,    PlayerCapacities.NOTHING,   1,  "Cycle ID_02_01 A", ScenePty.Name.SECRET_PATH,  true,  false, false,    false,  false,  false,  false,  false,  false, false, false));
        // From here movement is unrestricted until BACK_TO_FARM, which returns to WALK_ONLY.
        list.Add(State.SECRET_PATH_ESCAPE                      , new IngameState(PlayerMoveLimit.NO_LIMITATION, PlayerCapacities.NOTHING,   1,  "Cycle ID_02_01 A", ScenePty.Name.SECRET_PATH,  true,  false, false,    false,  false,  false,  false,  false,  false, false, false));
        list.Add(State.SECRET_PATH_GRAPPLE                     , new IngameState(PlayerMoveLimit.NO_LIMITATION, PlayerCapacities.GRAPPLE, 1,  "Cycle ID_02_01 A", ScenePty.Name.SECRET_PATH,  true,  false, false,    false,  false,  false,  false,  false,  false, false, false));
        list.Add(State.SECRET_PATH_GRAPPLE_DAY                 , new IngameState(PlayerMoveLimit.NO_LIMITATION, PlayerCapacities.GRAPPLE, 1,  "Cycle ID_02_01 A", ScenePty.Name.SECRET_PATH,  true,  false, false,    false,  false,  false,  false,  false,  false, false, false));
        list.Add(State.FOUND_DIA                               , new IngameState(PlayerMoveLimit.NO_LIMITATION, PlayerCapacities.GRAPPLE, 1,  "Cycle ID_02_01 A", ScenePty.Name.SECRET_PATH,  true,  false, false,    false,  false,  false,  false,  false,  false, false, false));
        // canyonDoorReady is true only in DIA_GRAPPLE_3 and CANYON_ENERGY_RESTORED; it is false
        // again from DIA_RAILS_IN_PLACE on.
        list.Add(State.DIA_GRAPPLE_3                           , new IngameState(PlayerMoveLimit.NO_LIMITATION, PlayerCapacities.GRAPPLE_3,1,  "Cycle idle 1",     ScenePty.Name.CANYON_PART_1, true,  true,  false,    false,  false,  false,  false,  false,  false, false, false));
        list.Add(State.CANYON_ENERGY_RESTORED                  , new IngameState(PlayerMoveLimit.NO_LIMITATION, PlayerCapacities.GRAPPLE_3,1,  "Cycle ID_08_00 A", ScenePty.Name.CANYON_PART_1, true,  true,  true,     false,  false,  false,  false,  false,  false, false, false));
        list.Add(State.DIA_RAILS_IN_PLACE                      , new IngameState(PlayerMoveLimit.NO_LIMITATION, PlayerCapacities.GRAPPLE_3,1,  "Cycle ID_08_00 A", ScenePty.Name.TRAIN_PART_1,  true,  false, true,     true,   false,  false,  false,  false,  false, false, false));
        list.Add(State.DIA_READY_FOR_HOVER                     , new IngameState(PlayerMoveLimit.NO_LIMITATION, PlayerCapacities.GRAPPLE_3,1,  "Cycle idle 2",     ScenePty.Name.TRAIN_PART_1,  true,  false, true,     true,   false,  false,  false,  false,  false, false, false));
        // In row order the preview index steps from 1 to 2 here, to 3 at DIA_RIVER_DOOR and to 4
        // at HEART_GO_INSIDE, and never goes back down.
        list.Add(State.DIA_HOVER                               , new IngameState(PlayerMoveLimit.NO_LIMITATION, PlayerCapacities.HOVER,    2,  "Cycle idle 2",     ScenePty.Name.TRAIN_PART_1,  true,  false, true,     true,   true,   false,  false,  false,  false, false, false));
        list.Add(State.TRAIN_READY                             , new IngameState(PlayerMoveLimit.NO_LIMITATION, PlayerCapacities.HOVER,    2,  "Cycle ID_14_00",   ScenePty.Name.TRAIN_PART_1,  true,  false, true,     true,   true,   true,   false,  false,  false, false, false));
        // Reading this row by column: liftDown, energyRestored, railsReady, trainReady and
        // riverDoorReady are true. trainDoorReady, true in DIA_HOVER and TRAIN_READY, is false
        // again.
        list.Add(State.DIA_RIVER_DOOR                          , new IngameState(PlayerMoveLimit.NO_LIMITATION, PlayerCapacities.HOVER,    3,  "Cycle idle 1",     ScenePty.Name.RIVER_PART_1,  true,  false, true,     true,   false,  true,   true,   false,  false, false, false));
        // riverDoorReady is true only in DIA_RIVER_DOOR; trainDoorOpened turns true here and stays
        // true in every later row.
        list.Add(State.RIVER_TRAIN_DOOR_READY                  , new IngameState(PlayerMoveLimit.NO_LIMITATION, PlayerCapacities.HOVER,    3,  "Cycle ID_20_01",   ScenePty.Name.HEART_PART_1,  true,  false, true,     true,   false,  true,   false,  true,   false, false, false));
        list.Add(State.DIA_READY_GO_INSIDE                     , new IngameState(PlayerMoveLimit.NO_LIMITATION, PlayerCapacities.HOVER,    3,  "Cycle ID_20_01",   ScenePty.Name.HEART_PART_1,  true,  false, true,     true,   false,  true,   false,  true,   false, false, false));
        list.Add(State.HEART_GO_INSIDE                         , new IngameState(PlayerMoveLimit.NO_LIMITATION, PlayerCapacities.HOVER,    4,  "Cycle ID_20_01",   ScenePty.Name.HEART_PART_1,  true,  false, true,     true,   false,  true,   false,  true,   true,  false, false));
        list.Add(State.HEART_INSIDE                            , new IngameState(PlayerMoveLimit.NO_LIMITATION, PlayerCapacities.HOVER,    4,  "Cycle ID_20_01",   ScenePty.Name.HEART_PART_1,  true,  false, true,     true,   false,  true,   false,  true,   true,  false, false));
        list.Add(State.HEART_INSIDE_MINOS_ROOM                 , new IngameState(PlayerMoveLimit.NO_LIMITATION, PlayerCapacities.HOVER,    4,  "Cycle ID_21_00",   ScenePty.Name.HEART_PART_1,  true,  false, true,     true,   false,  true,   false,  true,   true,  false, false));
        // infected is true only in this row. HEART_MINOS_DESTROYED clears it and sets
        // minosDestroyed, which stays true in the remaining rows and makes IngameStateManager fade
        // its global shader value to 1.
        list.Add(State.HEART_INSIDE_INFECTED                   , new IngameState(PlayerMoveLimit.NO_LIMITATION, PlayerCapacities.HOVER,    4,  "Cycle ID_21_00",   ScenePty.Name.HEART_PART_1,  true,  false, true,     true,   false,  true,   false,  true,   true,  true,  false));
        list.Add(State.HEART_MINOS_DESTROYED                   , new IngameState(PlayerMoveLimit.NO_LIMITATION, PlayerCapacities.HOVER,    4,  "Cycle ID_21_00",   ScenePty.Name.HEART_PART_1,  true,  false, true,     true,   false,  true,   false,  true,   true,  false, true));
        list.Add(State.HEART_MINOS_DESTROYED_LEAVING           , new IngameState(PlayerMoveLimit.NO_LIMITATION, PlayerCapacities.HOVER,    4,  "Cycle ID_27_00",   ScenePty.Name.HEART_PART_1,  true,  false, true,     true,   false,  true,   false,  true,   true,  false, true));
        list.Add(State.HEART_MINOS_DESTROYED_LEAVING_DONE      , new IngameState(PlayerMoveLimit.NO_LIMITATION, PlayerCapacities.HOVER,    4,  "Cycle ID_27_00",   ScenePty.Name.HEART_PART_1,  true,  false, true,     true,   false,  true,   false,  true,   true,  false, true));
        // trainInHeart, true from HEART_GO_INSIDE on, is false again from this row.
        list.Add(State.FINAL_CINEMATIC_LEAVING                 , new IngameState(PlayerMoveLimit.NO_LIMITATION, PlayerCapacities.HOVER,    4,  "Cycle ID_27_00",   ScenePty.Name.HEART_PART_1,  true,  false, true,     true,   false,  true,   false,  true,   false, false, true));
        list.Add(State.FINAL_CINEMATIC_LEAVING_DIA             , new IngameState(PlayerMoveLimit.NO_LIMITATION, PlayerCapacities.HOVER,    4,  "Cycle ID_27_00",   ScenePty.Name.HEART_PART_1,  true,  false, true,     true,   false,  true,   false,  true,   false, false, true));
        // Returns to WALK_ONLY with NOTHING but keeps the later world flags and preview index 4.
        list.Add(State.BACK_TO_FARM                            , new IngameState(PlayerMoveLimit.WALK_ONLY,    PlayerCapacities.NOTHING,   4,  "Cycle ID_27_00",   ScenePty.Name.HEART_PART_1,  true,  false, true,     true,   false,  true,   false,  true,   false, false, true));
    }

}
