using UnityEngine;
using PeldaRia.UI.Controller;
using PeldaRia.UI;

namespace PeldaRia.UI.ListView
{
    public class UIListViewItem : UIView
    {
    }
}
