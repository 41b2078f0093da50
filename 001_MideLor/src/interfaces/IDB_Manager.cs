/*
 * Contract for database upkeep: migration checks before and after a renewal, filling an empty
 * database by the user's choice or by force, and two parameterless DB_Is_ calls.
 */
using SQLite;

namespace MideLor.interfaces
{
    public interface IDB_Manager
    {
        /*Main Method*/
        void Migrate_DB_Check_Before_Renew();

        /*Main Method*/
        void Migrate_DB_Check_After_Renew();

        /*Methods*/
        void Fill_Empty_DB_By_User();

        /*Methods*/
        void Fill_Empty_DB_Force();

        /*Methods*/
        void DB_Is_Hardcopy();

        /*Methods*/
        void DB_Is_Startet();
    }
}
