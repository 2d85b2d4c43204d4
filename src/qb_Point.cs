/*
 * Holds one stroke point: a position plus up and direction vectors, all set together by
 * UpdatePoint, which both constructors call; the parameterless constructor sets all three to zero.
 */
using UnityEngine;

public class qb_Point {
    public Vector3 position;
    public Vector3 upVector;
    public Vector3 dirVector;
    public Quaternion rotation;

    public qb_Point() {
        UpdatePoint(Vector3.zero, Vector3.zero, Vector3.zero);
    }

    public qb_Point(Vector3 incomingPos, Vector3 incomingUpVector, Vector3 incomingDirVector) {
        UpdatePoint(incomingPos, incomingUpVector, incomingDirVector);
    }

    public void UpdatePoint(Vector3 incomingPos, Vector3 incomingUpVector, Vector3 incomingDirVector) { 
        position = incomingPos;
        upVector = incomingUpVector;
        dirVector = incomingDirVector;
    }
}
