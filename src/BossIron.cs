/*
 * Boss that turns edges of the level's boundary shape into iron edges. Boss's countdown calls
 * DoAction, which picks a shape point, starts the attack animation, effect and sound, and turns
 * the countdown off. When attackFx reports its appear animation through the OnAttackModeReady
 * method name set in Init, the iron edge is added and a fresh countdown starts. Edge lengths are
 * cached, and the cache is marked dirty after every slice and every added iron edge. If no point
 * qualifies, actions stay off until the next slice turns them back on.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using iSlash;
using UnityEngine;

/// <summary>
/// Pairs a shape point index with the length of the edge that starts at that point.
/// </summary>
struct ShapeEdgePoint
{
    public int index;
    public float length;

    public ShapeEdgePoint(int index, float length)
    {
        this.index = index;
        this.length = length;
    }
}

public class BossIron : Boss
{
    BoundaryShape boundaryShape;
    bool isEdgesDirty = true;
    float [] edgeLengths;
    float totalEdgeLength;
    float totalIronEdgeLength;
    bool isWatingStartAttackAnim;
    /// <summary>
    /// Minimum length of each neighbouring edge, read from "nearEdgeLen" in the settings XML; it
    /// stays zero if that node is missing.
    /// </summary>
    float minNearEdgeLength;
    int shapePointIndexToAddIron = -1;
    /// <summary>
    /// Edges shorter than this are never chosen.
    /// </summary>
    float minSelectableEdgeLength = 0.25f;
    /// <summary>
    /// Weight of the longest edge in the selection threshold of GetRandomBigEdgePoint, read from
    /// "bigEdgeSelectRation".
    /// </summary>
    float bigEdgeSelectRatio = 0.3f;

    #region Public Variables

    [Header("Sounds")]
    public AudioClip soundAttack;

    [Header("Linked Objects")]
    public BossIronAttackFx attackFx;

    #endregion

    #region MonoBehaviour Methods

    public override void Init(LevelBossData levelBossData, GameController controller, SliceBar bossLifebar)
    {
        base.Init(levelBossData, controller, bossLifebar);
        boundaryShape = controller.boundaryShape;

        attackFx.onAnimAppearRecevier = gameObject;
        attackFx.onAnimAppearMethod = "OnAttackModeReady";
    }

    protected override void SetSettings(LevelBossData levelBossData, BossData.BossSettings bossSettings)
    {
        base.SetSettings(levelBossData, bossSettings);

        XmlNode otherSettings = bossSettings.otherXML;
        foreach (XmlNode node in otherSettings.ChildNodes)
        {
            if (node.Name == "nearEdgeLen")
            {
                // Invariant culture makes a value such as 0.5 parse the same whatever the device
                // locale.
                minNearEdgeLength = float.Parse(node.InnerText, CultureInfo.InvariantCulture);
            }
            else if (node.Name == "bigEdgeSelectRation")
            {
                bigEdgeSelectRatio = float.Parse(node.InnerText, CultureInfo.InvariantCulture);
            }
        }

    }

    protected override void DoAction()
    {
        shapePointIndexToAddIron = FindBestShapePointIndex(boundaryShape.shapePoints);
        if (shapePointIndexToAddIron != -1)
        {
            isWatingStartAttackAnim = true;
            StartAttackMode();
        }
        // Turned off even when no point was found, so Update stops calling DoAction every frame;
        // OnAttackModeReady or OnShapeSliced turns it back on.
        isActionEnabled = false;
    }

    bool AddIronEdge()
    {
        int index;
        // A slice between DoAction and the effect's callback marks the edges dirty, so the stored
        // pick may no longer fit the new shape and the search runs again.
        if (isEdgesDirty || shapePointIndexToAddIron == -1)
            index = FindBestShapePointIndex(boundaryShape.shapePoints);
        else
            index = shapePointIndexToAddIron;
        shapePointIndexToAddIron = -1;

        if (index == -1)
            return false;

        var ironEdge = gameController.AddIronEdge(index);
        isEdgesDirty = true;
        ironEdge.ShowWithElectricityAnim();
        // Counting actions limits attack-once mode in OnChangeBossState to the time before the
        // first iron edge.
        actionCount++;
        return true;
    }

    int FindBestShapePointIndex(ShapePoint[] points)
    {
        if (isEdgesDirty)
            UpdateLenghts();

        // Stops once iron edges cover more than three quarters of the perimeter: with a perimeter
        // of 20, 16 units of iron returns -1.
        if (totalIronEdgeLength > totalEdgeLength * 0.75f)
        {
            Debug.Log("NOTE: Iron Edge'ler, toplam kenarlarin yarisindan fazla!");
            return -1;
        }
         
        int n = points.Length;
        var resultBig = new List<ShapeEdgePoint>(n/4);
        var resultSmall = new List<ShapeEdgePoint>(n/3);
        var totEdgeLength5 = totalEdgeLength / 5f;

        ShapePoint curPoint, nextPoint, prevPoint;
        // Edge i runs from point i to point i+1, wrapping around, and k trails i as the previous
        // index; it starts at n-1 so point 0 sees the last point.
        for (int k = n-1, i = 0; i < n; k = i, i++)
        {
            curPoint = points[i];
            nextPoint = points[(i+1)%n];
            prevPoint = points[k];

            if(curPoint.type == ShapePointType.Normal 
                && (prevPoint.type == ShapePointType.Normal || nextPoint.type == ShapePointType.Normal))
            {
                var curEdgeLen = edgeLengths[i];
                if (curEdgeLen < minSelectableEdgeLength)
                    continue;
                var prevEdgeLen = edgeLengths[k];
                var nextEdgeLen = edgeLengths[(i+1)%n];

                // A big candidate has normal edges on both sides, each longer than
                // minNearEdgeLength.
                if(prevPoint.type == ShapePointType.Normal
                    && nextPoint.type == ShapePointType.Normal
                    && prevEdgeLen > minNearEdgeLength
                    && nextEdgeLen > minNearEdgeLength)
                {
                    resultBig.Add(new ShapeEdgePoint(i, curEdgeLen));
                }
                else if ((nextPoint.type == ShapePointType.Normal && nextEdgeLen > minNearEdgeLength && curEdgeLen + prevEdgeLen < totEdgeLength5)
                    || (prevPoint.type == ShapePointType.Normal && prevEdgeLen > minNearEdgeLength && curEdgeLen + nextEdgeLen < totEdgeLength5))
                // En son küçük kenar listesine bakilacak
                {
                    resultSmall.Add(new ShapeEdgePoint(i, curEdgeLen));
                }
            }
        }

        // Tercihen buyuk kenarlara ekleme yapilmaya calisilacak
        if(resultBig.Count > 0)
        {
            return GetRandomBigEdgePoint(resultBig).index;
        }

        // Eger eklenebilecek uygun bir buyuk kenar yok ise
        // uygun kutuk kenarlardan birine ekleme yap
        if(resultSmall.Count > 0)
        {
            return GetRandomBigEdgePoint(resultSmall).index; 
        }

        return -1;
    }

    ShapeEdgePoint GetLongestEdgePoint(List<ShapeEdgePoint> points)
    {
        // Linear scan in which ties keep the earliest entry; an empty list throws.
        var longestPoint = points[0];
        for(int i=1; i<points.Count; i++)
        {
            if(points[i].length > longestPoint.length)
                longestPoint = points[i];
        }
        return longestPoint;
    }

    ShapeEdgePoint GetRandomBigEdgePoint(List<ShapeEdgePoint> points)
    {
        if (points.Count > 2)
        {
            var minLength = points[0].length;
            var maxLength = points[0].length;
            for (int i = 1; i < points.Count; i++)
            {
                var len = points[i].length;
                if (len < minLength)
                    minLength = len;
                if (len > maxLength)
                    maxLength = len;
            }

            if (minLength != maxLength)
            {
                // The threshold lies between min and max: with lengths 1 to 5 and ratio 0.3 it is
                // 2.2, so only edges of 2.2 or more stay, and for any ratio from 0 to 1 the
                // longest edge always stays.
                var selectAfterLength = maxLength * bigEdgeSelectRatio + minLength * (1f - bigEdgeSelectRatio);
                var newResult = new List<ShapeEdgePoint>(points.Count);
                for (int i = 0; i < points.Count; i++)
                {
                    if (points[i].length >= selectAfterLength)
                        newResult.Add(points[i]);
                }
                return newResult[Random.Range(0, newResult.Count)];
            }
        }

        // With two or fewer entries, or all lengths equal, every entry is equally likely.
        return points[Random.Range(0, points.Count)];
    }

    void UpdateLenghts()
    {
        var points = boundaryShape.shapePoints;
        int n = points.Length;
        edgeLengths = new float[n];
        totalEdgeLength = 0;
        totalIronEdgeLength = 0;

        ShapePoint curPoint, nextPoint;
        for (int i = 0; i < n; i++)
        {
            curPoint = points[i];
            nextPoint = points[(i+1)%n];

            var edgeLength = ShapePoint.Distance(curPoint, nextPoint);
            totalEdgeLength += edgeLength;
            // Iron length counts each edge that starts at an Iron point.
            if(curPoint.type == ShapePointType.Iron)
                totalIronEdgeLength += edgeLength;

            edgeLengths[i] = edgeLength;
        }

        isEdgesDirty = false;
    }

    protected override void StartAttackMode()
    {
        base.StartAttackMode();
        bossAnimator.StartAttackMode(true);
        attackFx.Play();
        soundManager.Play(soundAttack);
    }

    void OnAttackModeReady()
    {
        AddIronEdge();
        isWatingStartAttackAnim = false;
        isActionEnabled = true;
        // Actions resume even when AddIronEdge found no point, so another try follows after the
        // next delay.
        actionTime = GetActionTime();
    }

    #endregion

    #region Events

    protected override void OnGameStart()
    {
        base.OnGameStart();
        isActionEnabled = true;
        actionTime = GetActionTime();
        // Forces a fresh length scan on the first search of the game.
        isEdgesDirty = true;
        isWatingStartAttackAnim = false;
    }

    protected override void Reset()
    {
        base.Reset();
        attackFx.Reset();
    }

    protected override void OnShapeSliced(float slicePercentage)
    {
        // While an attack waits for its effect, slices leave actions off so no second attack
        // starts; OnAttackModeReady restarts them.
        if (!isActionEnabled && !isWatingStartAttackAnim)
        {
            isActionEnabled = true;
            actionTime = GetActionTime();
        }

        isEdgesDirty = true;
    }

    protected override void OnChangeBossHitPoint(float change)
    {
    }

    #endregion
}
