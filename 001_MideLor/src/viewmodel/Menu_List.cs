using System.Collections.Generic;

namespace MideLor.viewmodel
{
    /// <summary>
    /// The entries of the side menu in display order.
    /// </summary>
    public class Menu_List : List<Menu_Item>
    {
    }
}
