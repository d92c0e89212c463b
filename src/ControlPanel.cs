/*
 * Tags a control panel with its id, also used as its window's instance id.
 */
using UnityEngine;

namespace SynapseRack.ModularSystemV2
{
    public class ControlPanel : MonoBehaviour
    {
        public string PanelID { get; set; }
    }
}
