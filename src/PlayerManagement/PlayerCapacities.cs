/*
 * Serializable set of player abilities: how many grapnels may be used, whether hover is available,
 * and a focus flag. It is built either from explicit values or from an
 * IngameState.PlayerCapacities level.
 */
using UnityEngine;

[System.Serializable]
public class PlayerCapacities
{
    //World capacities
    public int nbGrapnelToBeUsed;
    public bool hasHover;
    public bool focus;

    

    public PlayerCapacities(int nbGrapnelToBeUsed, bool hasHover, bool focus)
    {
        this.nbGrapnelToBeUsed = nbGrapnelToBeUsed;
        this.hasHover = hasHover;
        this.focus = focus;
    }

    public PlayerCapacities(IngameState.PlayerCapacities capa)
    {
        // Each level extends the one before: GRAPPLE gives 1 grapnel, GRAPPLE_3 gives 3, and HOVER
        // gives 3 plus hover. Focus is false in every case. Any other value leaves the fields at 0
        // and false.
        switch (capa)
        {
            case (IngameState.PlayerCapacities.NOTHING) :
                nbGrapnelToBeUsed = 0;
                hasHover = false;
                focus = false;
                break;

            case (IngameState.PlayerCapacities.GRAPPLE):
                nbGrapnelToBeUsed = 1;
                hasHover = false;
                focus = false;
                break;

            case (IngameState.PlayerCapacities.GRAPPLE_3):
                nbGrapnelToBeUsed = 3;
                hasHover = false;
                focus = false;
                break;

            case (IngameState.PlayerCapacities.HOVER):
                nbGrapnelToBeUsed = 3;
                hasHover = true;
                focus = false;
                break;
        }
    }
}
