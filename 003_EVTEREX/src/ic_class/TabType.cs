/*
 * Enumerates calendar tab kinds: none, month detail, month list and year list.
 */
namespace EVTEREX.ic_class
{
    public enum TabType
    {
        Calendar_None,
        Calendar_Month_Detail,
        Calendar_Month_List,
        Calendar_Year_List
    }
}
