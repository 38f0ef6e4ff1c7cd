// Stand-in of the game's Floating: keeps an object afloat in water (the sample world has no water; it only holds its switch).
using UnityEngine;

public partial class Floating : MonoBehaviour
{
}
