/*
 * Checks how the story state drives scene objects, a shader global and the player's abilities.
 * Listener builds a parent object with an Animator and an IngameStateActive or IngameStateAction,
 * and returns its child. The child's active flag and the parent Animator's "IsOn" bool then show
 * what each listener did. The test reads them right after SetState, with no frame between.
 */
using UnityEngine;
using Xunit;

public class StoryStateTests : WorldTest {
	static GameObject Listener<T>(System.Action<T> init) where T : Component {
		GameObject obj = GameScenes.Make(typeof(T).Name);
		GameScenes.Make("Child", obj.transform);
		obj.Add<Animator>();
		obj.Add(init);
		obj.SetActive(true);
		// The child is returned, so callers read the listener's effect on its first child.
		return obj.transform.GetChild(0).gameObject;
	}

	[Fact]
	public void SetStateDrivesItsListenersAndTheMinosShaderGlobal() {
		GameScenes.Boot();
		GameObject door = Listener<IngameStateActive>(a => { a.activeState = IngameState.State.DIA_GRAPPLE_3; a.otherActiveStates = new[] { IngameState.State.CANYON_ENERGY_RESTORED }; });
		GameObject minos = Listener<IngameStateActive>(a => { a.activeState = IngameState.State.HEART_MINOS_DESTROYED; a.invertActivation = true; });
		GameObject rails = Listener<IngameStateAction>(a => { a.checkEnergyRestored = true; a.checkTrainReady = true; });
		// The Animator sits on the parent, so it is found from the returned child through
		// GetComponentInParent.
		Animator heart = Listener<IngameStateAction>(a => { a.actionToPerform = IngameStateAction.ActionToPerform.PLAY_ANIM; a.checkMinosDestroyed = true; a.whenState = IngameStateAction.ActionWhen.FALSE; }).GetComponentInParent<Animator>();
		Engine.Step();
		// At the start no listed state is reached: door and rails are off, the inverted minos is
		// on, and the heart animation is on since MINOS destroyed is false.
		Assert.Equal(new[] { false, true, false, true }, new[] { door.activeSelf, minos.activeSelf, rails.activeSelf, heart.GetBool("IsOn") });

		// CANYON_ENERGY_RESTORED is one of the door's other states and satisfies the rails' energy
		// check, so both turn on during the call.
		IngameStateManager.script.SetState(IngameState.State.CANYON_ENERGY_RESTORED);
		Assert.Equal(new[] { true, true, true, true }, new[] { door.activeSelf, minos.activeSelf, rails.activeSelf, heart.GetBool("IsOn") });
		Engine.Run(60);
		// The shader global stays 0 for 60 frames while the minos is not destroyed.
		Assert.Equal(0f, Shader.GetGlobalFloat("_MinosDeadGlobal"));

		IngameStateManager.script.SetState(IngameState.State.HEART_MINOS_DESTROYED);
		// HEART_MINOS_DESTROYED turns the door, the inverted minos and the heart animation off,
		// and the rails stay on.
		Assert.Equal(new[] { false, false, true, false }, new[] { door.activeSelf, minos.activeSelf, rails.activeSelf, heart.GetBool("IsOn") });
		Engine.Run(10);
		// The global fades: after 10 frames it is between 0.05 and 0.95, and it reaches 1 after
		// 60.
		Assert.InRange(Shader.GetGlobalFloat("_MinosDeadGlobal"), 0.05f, 0.95f);
		Engine.Run(50);
		Assert.Equal(1f, Shader.GetGlobalFloat("_MinosDeadGlobal"));
		Assert.Empty(Engine.errors);
	}

	// The story state table as the player reads it: walk-only limit, grapnels and hover; an unknown state is START.
	[Theory]
	[InlineData(IngameState.State.NONE, true, 0, false)]
	[InlineData(IngameState.State.SECRET_PATH_ESCAPE, false, 0, false)]
	[InlineData(IngameState.State.SECRET_PATH_GRAPPLE, false, 1, false)]
	[InlineData(IngameState.State.DIA_GRAPPLE_3, false, 3, false)]
	[InlineData(IngameState.State.DIA_HOVER, false, 3, true)]
	[InlineData(IngameState.State.BACK_TO_FARM, true, 0, false)]
	public void StateSetsThePlayersLimitAndCapacities(IngameState.State state, bool walkOnly, int grapnels, bool hover) {
		GameScenes.Boot();
		Engine.Step();
		// The player is built after a frame of the booted scenes and is given one frame before the
		// state is set.
		GameObject player = GameWorld.Player();
		Engine.Step();
		IngameStateManager.script.SetState(state);
		Assert.Equal(walkOnly, player.GetComponent<PlayerRigidbodyMove>().IsWalkOnly());
		Assert.Equal(grapnels, PlayerHandler.script.GetCapacities().nbGrapnelToBeUsed);
		Assert.Equal(hover, PlayerHandler.script.GetCapacities().hasHover);
	}
}
