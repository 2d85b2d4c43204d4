/*
 * Wharf construction stages, fixed at 0 through 3 in build order.
 */
namespace Assets.Farm.Scripts.Controller
{
      public enum WharfState
    {
        BeforeConstruction = 0,
        UnderConstruction = 1,
        CompleteConstructionConfirm = 2,
        Completed = 3
    }
}
