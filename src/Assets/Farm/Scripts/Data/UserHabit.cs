/*
 * Declares an empty data class that holds no fields or behavior.
 */
namespace Assets.Farm.Scripts.Data
{
    public class UserHabit
    {
        
    }
}
