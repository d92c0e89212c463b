/*
 * Plain fields for a window's id, placement and options; UIManager sets them and the serializer
 * reads position and size.
 */
using UnityEngine;

namespace SynapseRack.UIToolkit
{
    public class UIWindow : MonoBehaviour
    {
        public string windowTypeID;
        public string instanceID;
        public Vector2 position;
        public Vector2 size;
        public bool canPin;
        public bool closeOption;
        public bool resizable;
    }
}
