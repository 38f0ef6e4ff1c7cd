// Stand-in of the game's Container: a chest.
using UnityEngine;

public partial class Container : MonoBehaviour
{
}
