/*
 * Recolors a UI graphic's mesh with a vertical two-color gradient: ModifyMesh pulls the vertex
 * stream, ModifyVertices finds the lowest and highest vertex y and blends bottomColor to topColor
 * by each vertex's height, and the result replaces the mesh.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

//=============================================================================
// Gradient
//=============================================================================
[AddComponentMenu("UI/Effects/Gradient")]
public class Gradient : BaseMeshEffect
{
 [SerializeField]
 private Color32 topColor = Color.white;

 [SerializeField]
 private Color32 bottomColor = Color.black;

 //=============================================================================
 // ModifyMesh
 //=============================================================================
 public override void ModifyMesh(VertexHelper vh)
 {
  // When the effect is inactive the mesh is left as generated.
  if (!IsActive())
  {
   return;
  }

  var vertexList = new List<UIVertex>();
  vh.GetUIVertexStream(vertexList);

  ModifyVertices(vertexList);

  // Clear before re-adding, or the recolored triangles would be added alongside the old ones.
  vh.Clear();
  vh.AddUIVertexTriangleStream(vertexList);
 }

 //=============================================================================
 // ModifyVertices
 //=============================================================================
 public void ModifyVertices(List<UIVertex> vertexList)
 {
  var count = vertexList.Count;

  // An empty mesh is left untouched, which also avoids reading vertexList[0].
  if (count > 0)
  {
   float _maxYVector;
   float _minYVector;

   UIVertex vertex;

   // ①最大値を仮入れ
   vertex = vertexList[0];
   _minYVector = vertex.position.y;
   _maxYVector = vertex.position.y;

   // ②繰り返し処理で最大値、最小値の取得
   for (int i = 1; i < count; i++)
   {
    var tmp = vertexList[i];

    var x = tmp.position.y;

    if (x > _maxYVector)
    {
     _maxYVector = x;
    }
    else if (x < _minYVector)
    {
     _minYVector = x;
    }
   }

   // ③③値の差を算出
   float height = _maxYVector - _minYVector;
   for (int i = 0; i < count; i++)
   {//④差を利用し、(curY - minY) / height から
                                // 重み(0.0f ～ 1.0f)を算出
                                // 重みを利用して補間
    var vertex2 = vertexList[i];
    // The weight is 0 at the lowest vertex and 1 at the highest; with min -50 and max 50, a vertex
    // at y 0 gets 0.5, a halfway blend.
    vertex2.color = Color32.Lerp(bottomColor, topColor, (vertex2.position.y - _minYVector) / height);
    vertexList[i] = vertex2;

   }
  }
 }
}
