/*
 * Draws freehand strokes that follow the mouse, as world-space LineRenderers on a plane a fixed
 * distance in front of the main camera. StartPaint creates a head-cap renderer, records the press
 * point and creates the main renderer. It then starts the Painting coroutine. Each frame that
 * coroutine adds mouse points that are far enough from the last one, has CurveBehavior turn them
 * into a spline, and copies the spline into the main renderer. StopPaint stops the coroutine,
 * places the end cap and clears the per-stroke lists, leaving three child objects per stroke in
 * m_PaintedStrokes for the clear methods.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PaintLine : MonoBehaviour 
{
    /// <summary>
    /// Used only by StartPaint, when it first builds m_CurrentMaterial.
    /// </summary>
    private static readonly string Pick_Shader_Name = "Transparent/Cutout/Soft Edge Unlit";

    public Color PaintColor;
    public float DrawWidth = 1.0f;
    /// <summary>
    /// Divides DrawWidth to give the minimum move between recorded points, so larger values keep
    /// points closer together. At 0 the float division gives infinity, so no point after the press
    /// point is recorded.
    /// </summary>
    public float PaintSmoothDegree = 5.0f;
    /// <summary>
    /// Added to the camera's near-clip distance in Start to get the drawing depth.
    /// </summary>
    public float CameraSpacePosZOffset = 1.0f;
    public Texture PaintCapTex;
    public Texture PaintStrokeTex;

    /// <summary>
    /// Painting hands it m_LinePoints as control points and reads back CurveCoordinates after
    /// DrawSpline.
    /// </summary>
    public CurveImplementation CurveBehavior;
    private LineRenderer m_MainLineRenderer;
    private LineRenderer m_LineHeadCapRenderer;
    private LineRenderer m_LineEndCapRenderer;

    private Vector3 m_StrokeStartPoint;
    private Vector3 m_PaintCanvasPos;
    private float m_CameraSpacePosZ;
    private Transform m_PaintCanvasPivot;

    /// <summary>
    /// Every object made by DrawStroke, in creation order; ResetPaint leaves it intact so finished
    /// strokes can still be cleared.
    /// </summary>
    private List<GameObject> m_PaintedStrokes;
    /// <summary>
    /// All points of the current stroke, including cap tips; its last entry is the reference for
    /// the distance check in Painting.
    /// </summary>
    private List<Vector3> m_AllLinePoints;
    /// <summary>
    /// Only the mouse points, which serve as spline control points.
    /// </summary>
    private List<Vector3> m_LinePoints;
    /// <summary>
    /// Spline samples currently drawn by the main renderer, rebuilt each time a point is added.
    /// </summary>
    private List<Vector3> m_CurvePoints;
    private int m_CurvePointsCount;
    private int m_StrokeIndex;
    /// <summary>
    /// Set once the head cap is placed, so each stroke places it only once.
    /// </summary>
    private bool m_HeadTapIsDraw;
    private Material m_CurrentMaterial;

    /// <summary>
    /// Fixes the drawing depth once: with a near plane of 0.3 and the default offset of 1, points
    /// go at camera-space z 1.3. The lists must exist before StartPaint, which writes to them
    /// straight away.
    /// </summary>
    void Start()
    {
        //获取Camera camera到近截面 的距离
        m_CameraSpacePosZ = Camera.main.nearClipPlane + CameraSpacePosZOffset;
        m_AllLinePoints = new List<Vector3>();
        m_PaintedStrokes = new List<GameObject>();
        // New strokes are parented under this object's transform.
        m_PaintCanvasPivot = this.transform;
        m_LinePoints = new List<Vector3>();
        m_CurvePoints = new List<Vector3>();
    }
    /// <summary>
    /// 绘制笔画.
    /// </summary>
    private LineRenderer DrawStroke(Texture strokeTex)
    {
        // The renderer starts disabled and callers enable it only once it has positions, so a cap
        // that never gets placed stays invisible.
        GameObject stroke = new GameObject();
        //计数当前笔画，用于命名
        m_StrokeIndex += 1;
        // The counter restarts at zero in ResetPaint, so each stroke's head cap, body and end cap
        // are named Stroke1, Stroke2 and Stroke3.
        stroke.name = string.Format("Stroke{0}", m_StrokeIndex);
        //将画好的笔画添加到特定的List进行保存
        m_PaintedStrokes.Add(stroke);
        //设置stroke对象的父亲
        stroke.transform.SetParent(m_PaintCanvasPivot);
        //为该对象添加 LineRenderer 组件.
        var lineRenderer = stroke.AddComponent<LineRenderer>();
        //为线条设置材质、纹理、颜色及宽度DrawWidth.
        lineRenderer.material = m_CurrentMaterial;
        // These assignments go to the renderer's own material, so cap and body can carry different
        // textures from the one base material.
        lineRenderer.material.mainTexture = strokeTex;
        lineRenderer.material.color = this.PaintColor;
        // Constant width along the whole line.
        lineRenderer.SetWidth(DrawWidth, DrawWidth);
        lineRenderer.enabled = false;
        return lineRenderer;
    }

    private void DrawRoundCap(bool IsHeadCap)
    {
        // The head call only creates the cap renderer and records the press point; Painting
        // positions the cap later, once the curve has a direction. This first point seeds
        // m_AllLinePoints, which Painting indexes from its end.
        if (IsHeadCap)
        {
            m_LineHeadCapRenderer = DrawStroke(PaintCapTex);
            //设置 坐标点Vector3
            Vector3 position;
            //给position的x，y赋值为 鼠标的位置
            float x = Input.mousePosition.x;
            float y = Input.mousePosition.y;
            position.x = x;
            position.y = y;
            //根据相机坐标空间的position.z转换到世界坐标空间
            m_PaintCanvasPos = Camera.main.transform.TransformPoint(0, 0, m_CameraSpacePosZ);
            position.z = Camera.main.WorldToScreenPoint(m_PaintCanvasPos).z;
            //将区域（Camera Viewport）转换到世界坐标空间
            position = Camera.main.ScreenToWorldPoint(position);
            m_LinePoints.Add(position);
            //将该点添加到记录了每一笔线条的List中.
            m_AllLinePoints.Add(position);
        }
        else
        {
            // Extends the stroke by half DrawWidth past the last curve sample, along its final
            // segment. Example: last samples (0,0,0) then (1,0,0) with DrawWidth 1 give vertices
            // (0.5,0,0), (1,0,0), (1.5,0,0).
            m_LineEndCapRenderer = DrawStroke(PaintCapTex);
            List<Vector3> curvePointList = new List<Vector3>(); 
            int vertexCount = m_CurvePoints.Count;
            if (vertexCount >= 2)
            {
                Vector3 position2 = m_CurvePoints[vertexCount - 1];
                Vector3 position1 = m_CurvePoints[vertexCount - 2];
                Vector3 directionVector = position2 - position1;
                Vector3 normalizeDirVector = Vector3.Normalize(directionVector);
                Vector3 unitVector = normalizeDirVector * DrawWidth * 0.5f;
                position1 = position2 - unitVector;
                Vector3 position0 = position2;
                Vector3 position3 = unitVector + position2;
                m_LineEndCapRenderer.enabled = true;
                m_LineEndCapRenderer.SetVertexCount(3);
                m_LineEndCapRenderer.SetPosition(0, position1);
                m_LineEndCapRenderer.SetPosition(1, position0);
                m_LineEndCapRenderer.SetPosition(2, position3);
                curvePointList.Add(position1);
                curvePointList.Add(position0);
                curvePointList.Add(position3);
                m_AllLinePoints.Add(position3);
            }
            else if (m_AllLinePoints.Count == 1)
            {
                // A press with no movement has only the press point, so a vertical segment of
                // length DrawWidth centered on it marks the tap. In any other case with fewer than
                // two curve samples, nothing is drawn and the cap stays disabled.
                Vector3 upUnitVector = m_AllLinePoints[0] - Vector3.up * DrawWidth / 2;
                Vector3 downUnitVector = m_AllLinePoints[0] + Vector3.up * DrawWidth / 2;
                m_LineEndCapRenderer.enabled = true;
                m_LineEndCapRenderer.SetVertexCount(2);
                m_LineEndCapRenderer.SetPosition(0, upUnitVector);
                m_LineEndCapRenderer.SetPosition(1, downUnitVector);
                m_AllLinePoints.Add(downUnitVector);
            }
        }
    }

    /// <summary>
    /// 重置属性.
    /// </summary>
    private void ResetPaint()
    {
        // Clearing the head-cap flag lets the next stroke place its own cap.
        m_AllLinePoints.Clear();
        m_LinePoints.Clear();
        m_CurvePoints.Clear();
        m_CurvePointsCount = 0;
        m_StrokeIndex = 0;
        m_HeadTapIsDraw = false;
    }

    /// <summary>
    /// 销毁该实例对象的时候,释放所有载入的纹理及自身.
    /// </summary>
    private void OnDestroy()
    {
        // Destroys the objects in both texture fields, the main line renderer component and the
        // base material, then empties the lists. The null checks let it run even if Start never
        // ran.
        if (PaintCapTex != null)
        {
            Destroy(PaintCapTex);
        }

        if (PaintStrokeTex != null)
        {
            Destroy(PaintStrokeTex);
        }

        if (m_MainLineRenderer != null)
        {
            Destroy(m_MainLineRenderer);
        }

        if (m_CurrentMaterial != null)
        {
            Destroy(m_CurrentMaterial);
        }

        if (m_AllLinePoints != null)
        {
            m_AllLinePoints.Clear();
        }

        if (m_PaintedStrokes != null)
        {
            m_PaintedStrokes.Clear();
        }

        if (m_LinePoints != null)
        {
            m_LinePoints.Clear();
        }

        if (m_CurvePoints != null)
        {
            m_CurvePoints.Clear();
        }
    }

    /// <summary>
    /// 开始绘制
    /// </summary>
    public void StartPaint()
    {
        // One material serves every stroke: each renderer copies it through its material getter.
        if (m_CurrentMaterial == null)
        {
            m_CurrentMaterial = new Material(Shader.Find(Pick_Shader_Name));
        }
        //绘制笔画
        DrawRoundCap(true);
        // Order matters: the head call must run first so m_AllLinePoints holds a point before
        // Painting reads its last entry. The body is created second, making it the middle object
        // of each three-object group.
        m_MainLineRenderer = DrawStroke(PaintStrokeTex);
        // Passing true keeps the coroutine looping until StopAllCoroutines in StopPaint.
        StartCoroutine(Painting(true));
    }

    /// <summary>
    /// 结束绘制
    /// </summary>
    public void StopPaint()
    {
        // Stopping first ends point collection. ResetPaint must come after DrawRoundCap(false),
        // because the end cap reads m_CurvePoints and m_AllLinePoints.
        StopAllCoroutines();
        DrawRoundCap(false);
        ResetPaint();
    }
    /// <summary>
    /// 清除已绘制的笔画.
    /// </summary>
    public void ClearPaintedStrokes()
    {
        // Destroys each stroke's own material copy along with its object; the base material is
        // kept for later strokes.
        foreach (var item in m_PaintedStrokes)
        {
            Destroy(item.GetComponent<LineRenderer>().material);
            Destroy(item);
        }
        m_PaintedStrokes.Clear();
    }

    public void ClearLastStroke()
    {
        // Each stroke owns three consecutive entries (head cap, body, end cap), so the last three
        // objects are removed. With fewer than three entries nothing happens. Removing from the
        // highest index down keeps the remaining indices valid.
        int strokeCount = m_PaintedStrokes.Count / 3;
        if (strokeCount > 0)
        {
            int stableIndex = m_PaintedStrokes.Count - 1;
            for (int i = 0; i < 3; ++i)
            {
                int index = stableIndex - i;
                Destroy(m_PaintedStrokes[index].GetComponent<LineRenderer>().material);
                Destroy(m_PaintedStrokes[index]);
                m_PaintedStrokes.RemoveAt(index);
            }
        }
    }

    /// <summary>
    /// 绘制当前线条.
    /// </summary>
    /// <param name="StartPainting">是否持续绘制.</param>
    IEnumerator Painting(bool StartPainting)
    {
        // Runs once per frame after rendering. Each pass maps the mouse onto the drawing plane and
        // extends the curve only when the point is new and far enough from the last recorded
        // point.
        do
        {
            yield return new WaitForEndOfFrame();
            //给position的x，y赋值为 鼠标的位置    
            float screenX = Input.mousePosition.x;
            float screenY = Input.mousePosition.y;

            //初始化坐标 position.
            Vector3 position;
            position.x = screenX;
            position.y = screenY;
            //根据相机坐标空间的position.z转换到世界坐标空间
            m_PaintCanvasPos = Camera.main.transform.TransformPoint(0, 0, m_CameraSpacePosZ);
            position.z = Camera.main.WorldToScreenPoint(m_PaintCanvasPos).z;
            position = Camera.main.ScreenToWorldPoint(position);
            // An exact repeat of any recorded point, such as from an unmoved mouse, is skipped.
            if (!m_AllLinePoints.Contains(position))
            {
                float distance = Vector3.Distance(m_AllLinePoints[m_AllLinePoints.Count - 1], position);
                // Example: DrawWidth 1 and PaintSmoothDegree 5 need a move of at least 0.2 units
                // before a point is kept.
                if (distance >= DrawWidth / PaintSmoothDegree)
                {
                    //该点添进相应List进行保存    
                    m_LinePoints.Add(position);
                    m_AllLinePoints.Add(position);
                    // The list itself is handed over, and the whole curve is recomputed from all
                    // control points each time.
                    CurveBehavior.ControlPoints = m_LinePoints;
                    CurveBehavior.DrawSpline();
                    m_CurvePoints.Clear();
                    // The last curve coordinate is left out. The vertex count grows with each
                    // sample and ends at Length - 1, replacing the previous curve.
                    for (int i = 0; i < CurveBehavior.CurveCoordinates.Length - 1; ++i)
                    {
                        m_CurvePoints.Add(CurveBehavior.CurveCoordinates[i]);
                        m_MainLineRenderer.enabled = true;
                        m_MainLineRenderer.SetVertexCount(i + 1);
                        m_MainLineRenderer.SetPosition(i, m_CurvePoints[i]);
                    }
                }
            }

            // The head cap waits for three curve samples so the first segment has a direction,
            // pointing back from sample 1 to sample 0. Example: samples (0,0,0) then (1,0,0) with
            // DrawWidth 1 give cap vertices (0.5,0,0), (0,0,0), (-0.5,0,0).
            m_CurvePointsCount = m_CurvePoints.Count;
            if (m_CurvePointsCount >= 3 && m_HeadTapIsDraw == false)
            {
                m_HeadTapIsDraw = true;
                Vector3 position0 = m_CurvePoints[0];
                Vector3 position1 = m_CurvePoints[1];
                Vector3 directionVector = position0 - position1;
                Vector3 normalizeDirVector = Vector3.Normalize(directionVector);
                Vector3 unitVector = normalizeDirVector * DrawWidth * 0.5f;
                position1 = position0 - unitVector;
                Vector3 position2 = position0;
                Vector3 position3 = unitVector + position0;
                m_LineHeadCapRenderer.enabled = true;
                m_LineHeadCapRenderer.SetVertexCount(3);
                m_LineHeadCapRenderer.SetPosition(0, position1);
                m_LineHeadCapRenderer.SetPosition(1, position2);
                m_LineHeadCapRenderer.SetPosition(2, position3);
                // The cap tip becomes the last entry, so the next distance check measures from
                // that tip instead of from the last mouse point.
                m_AllLinePoints.Add(position3);
            }
        }
        while (StartPainting);
    }
}
