/*
 * Records a stroke as an ordered list of qb_Point; AddPoint appends a new point and makes it the
 * current one, so GetCurPoint returns null until the first AddPoint.
 */
using System.Collections.Generic;
using UnityEngine;

public class qb_Stroke {

    List<qb_Point> points;

    qb_Point curPoint;

    public qb_Stroke() {
        points = new List<qb_Point>();
    }

    public qb_Point AddPoint(Vector3 position, Vector3 upVector, Vector3 dirVector) {
        qb_Point p = new qb_Point(position, upVector, dirVector);
        points.Add(p);
        curPoint = p;
        return curPoint;
    }

    public List<qb_Point> GetPoints() {
        return points;
    }

    public qb_Point GetCurPoint() { 
        return curPoint;
    }
}
