using Unity.Collections;
using UnityEngine;

public class Volcano : TrackingBehaviour<Volcano>
{
    /*  PROPERTIES    */
    
    /*  ATTRIBUTES    */
    
    /*  UNITY MESSAGE METHODS    */
    /*  UNITY EDITOR METHODS    */
    /*  METHODS    */
}
