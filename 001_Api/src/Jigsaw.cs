/*
 * Builds a grid of jigsaw pieces from a picture and tracks whether the puzzle is solved. Generate
 * gives each cell four side shapes so that neighbouring sides complement each other. It then picks
 * a prefab by the resulting four-digit code, places it, and cuts the cell's part of the picture,
 * with room for tabs, into its own texture. Pieces moved by JPieceController record their links in
 * the Piece objects, and CheckFinish compares those links with the grid neighbours; when they all
 * match, OnGUI shows a button that quits the application. A static Instance gives the controllers
 * access to the newest Jigsaw.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class Piece
{
    public SideType top;
    public SideType right;
    public SideType bottom;
    public SideType left;
    /// <summary>
    /// x holds the row and y the column; both are -1 until Generate fills them.
    /// </summary>
    public int x = -1, y = -1;
    public GameObject pieceObj;

    /// <summary>
    /// Set by CheckAttachments on a drop and cleared when either piece is lifted; CheckFinish
    /// compares them with the grid neighbours.
    /// </summary>
    public Piece topConnect;
    public Piece rightConnect;
    public Piece bottomConnect;
    public Piece leftConnect;

    public override string ToString()
    {
        // Concatenates the side values in top, right, bottom, left order; for example, top 1,
        // right 2, bottom 1, left 2 gives "1212". Generate matches prefab names against this code
        // and names each instance with it.
        return ((int)top).ToString() + ((int)right).ToString() + ((int)bottom).ToString() + ((int)left).ToString();
    }


    /// <summary>
    /// Describes the four links as the linked pieces' codes joined by "-", with "null" for a
    /// missing link.
    /// </summary>
    public string GetLinks()
    {
        string s = "";

        if (topConnect != null)
        {
            s += topConnect.ToString();
        }
        else
        {
            s += "null";
        }
        s += "-";

        if (rightConnect != null)
        {
            s += rightConnect.ToString();
        }
        else
        {
            s += "null";
        }
        s += "-";

        if (bottomConnect != null)
        {
            s += bottomConnect.ToString();
        }
        else
        {
            s += "null";
        }
        s += "-";

        if (leftConnect != null)
        {
            s += leftConnect.ToString();
        }
        else
        {
            s += "null";
        }

        return s;
    }
}

public class Jigsaw : MonoBehaviour
{
    /// <summary>
    /// Candidate meshes; Generate instantiates those whose names contain a cell's side code.
    /// </summary>
    public Transform[] jigsawPiecePrefabs;
    /// <summary>
    /// Source image; GetPixels reads from it, so it must be a readable texture.
    /// </summary>
    public Texture2D pic;
    public int jigsawWidth = 6, jigsawHeight = 6;
    /// <summary>
    /// Instantiated piece transforms per row, kept so the next Generate can destroy them and
    /// MixPieces can scatter them.
    /// </summary>
    private List<List<Transform>> pieceObjs = new List<List<Transform>>();

    private Piece[,] pieces;
    public Piece[,] Pieces
    {
        get { return pieces; }
    }

    /// <summary>
    /// Set by CheckFinish; while it is true, OnGUI draws the solved button.
    /// </summary>
    private bool solved;

    public static Jigsaw Instance { get; private set; }

    /// <summary>
    /// The newest Jigsaw wins: an earlier instance's whole game object is destroyed and Instance
    /// points here.
    /// </summary>
    private void Awake()
    {
        if (Instance != null)
        {
            Destroy(Instance.gameObject);
        }

        Instance = this;
    }

    private void OnGUI()
    {
        if (solved)
        {
            // A 200 by 40 button centred on the screen; clicking it quits the application.
            if (GUI.Button(new Rect(Screen.width * 0.5f - 100, Screen.height * 0.5f - 20, 200, 40), "Jigsaw solved!"))
            {
                Application.Quit();
            }
        }
    }

    /// <summary>
    /// Linear search over the grid by scene object; returns null when no piece holds go. Generate
    /// must have run first, since this reads pieces.
    /// </summary>
    public Piece GetPieceByGameObject(GameObject go)
    {
        Piece[,] grid = pieces;
        int ubound0 = grid.GetUpperBound(0);
        int ubound1 = grid.GetUpperBound(1);

        for (int i = grid.GetLowerBound(0); i <= ubound0; i++)
        {
            for (int j = grid.GetLowerBound(1); j <= ubound1; j++)
            {
                Piece p = grid[i, j];

                if (p.pieceObj == go)
                {
                    return p;
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Starts from solved and clears it when any shaped side is not linked to the grid neighbour on
    /// that side.
    /// </summary>
    public void CheckFinish()
    {
        solved = true;

        for (int i = 0; i < jigsawHeight; i++)
        {
            for (int j = 0; j < jigsawWidth; j++)
            {
                // Sides equal to NONE need no link. For the top row this only reads pieces[i - 1,
                // j] when top is not NONE, so every border side must hold NONE; the other three
                // checks rely on the same.
                if (pieces[i, j].top != SideType.NONE)
                {
                    if (pieces[i, j].topConnect == null || (pieces[i, j].topConnect != pieces[i - 1, j]))
                    {
                        solved = false;
                        // break leaves only the current row; later rows are still scanned, but
                        // nothing sets solved back to true.
                        break;
                    }
                }

                if (pieces[i, j].right != SideType.NONE)
                {
                    if (pieces[i, j].rightConnect == null || (pieces[i, j].rightConnect != pieces[i, j + 1]))
                    {
                        solved = false;
                        break;
                    }
                }

                if (pieces[i, j].bottom != SideType.NONE)
                {
                    if (pieces[i, j].bottomConnect == null || (pieces[i, j].bottomConnect != pieces[i + 1, j]))
                    {
                        solved = false;
                        break;
                    }
                }

                if (pieces[i, j].left != SideType.NONE)
                {
                    if (pieces[i, j].leftConnect == null || (pieces[i, j].leftConnect != pieces[i, j - 1]))
                    {
                        solved = false;
                        break;
                    }
                }
            }
        }
    }

    public void Generate()
    {
        // The pieces of an earlier card are detached before the deferred Destroy, so the new
        // pieces are the jigsaw's children 0..n-1.
        foreach (List<Transform> row in pieceObjs)
        {
            foreach (Transform old in row)
            {
                old.SetParent(null);
                Destroy(old.gameObject);
            }
        }
        pieceObjs.Clear();
        // Rows come first: pieces[i, j] is row i, column j.
        pieces = new Piece[jigsawHeight, jigsawWidth];

        for (int i = 0; i < jigsawHeight; i++)
        {
            List<Transform> rowPieces = new List<Transform>();

            for (int j = 0; j < jigsawWidth; j++)
            {
                pieces[i, j] = new Piece();

                if (j > 0)
                {
                    // Complements the left neighbour's right side, so the pair sums to 3.
                    pieces[i, j].left = (SideType)(3 - (int)pieces[i, j - 1].right);
                }

                if (j < jigsawWidth - 1)
                {
                    // Random.Range with int bounds excludes the upper bound, so inner sides are 1
                    // or 2; the last column's right side keeps its default.
                    pieces[i, j].right = (SideType)(UnityEngine.Random.Range(1, 3)); 
                }

                if (i > 0)
                {
                    pieces[i, j].top = (SideType)(3 - (int)pieces[i - 1, j].bottom);
                }

                if (i < jigsawHeight - 1)
                {
                    pieces[i, j].bottom = (SideType)(UnityEngine.Random.Range(1, 3)); 
                }
                
                // Every prefab whose name contains the four-digit code is instantiated for this
                // cell.
                foreach (Transform prefab in jigsawPiecePrefabs)
                {
                    if (prefab.name.Contains(pieces[i, j].ToString()))
                    {
                        // Columns are one unit apart and centred: with width 6, j = 0 gives -2.5
                        // and j = 5 gives 2.5. Rows step down in z: with height 6, i = 0 gives
                        // -1.5 and i = 5 gives -6.5.
                        float x = -jigsawWidth * 0.5f + j + 0.5f;
                        float z = -jigsawHeight * 0.5f - i + 1.5f;

                        Transform instance = GameObject.Instantiate(prefab, transform);
                        instance.localPosition = new Vector3(x, 0, z);
                        instance.localEulerAngles = Vector3.zero;
                        instance.localScale = Vector3.one / 10;
                        instance.name = pieces[i, j].ToString();

                        Renderer r = instance.GetComponentInChildren<Renderer>(true);
                        // Tab allowance in hundredths of a cell: 20 for a convex side, 10 for any
                        // other shaped side, 0 for NONE.
                        int leftMargin = pieces[i, j].left == SideType.NONE ? 0 : (pieces[i, j].left == SideType.CONVEX ? 20 : 10);
                        int topMargin = pieces[i, j].top == SideType.NONE ? 0 : (pieces[i, j].top == SideType.CONVEX ? 20 : 10);

                        // Pixels per cell unit, taken from the shorter image side so the grid
                        // fits: a 600 px high picture with 6 rows gives pixelsPerUnit = 1.
                        float pixelsPerUnit;
                        if (pic.width > pic.height)
                        {
                           pixelsPerUnit = (float)pic.height / jigsawHeight / 100;                           
                        }
                        else
                        {
                            pixelsPerUnit = (float)pic.width / jigsawWidth / 100;
                        }

                        // Crop box in picture pixels, measured from the top-left. Example with
                        // pixelsPerUnit = 1: column 1 with a convex left side starts at cropX = 80
                        // and is 100 + 20 + right margin wide.
                        int cropX = (int)((100 * j - leftMargin) * pixelsPerUnit);
                        int cropY = (int)((100 * i - topMargin) * pixelsPerUnit);
                        int width = (int)((100 + leftMargin + (pieces[i, j].right == SideType.NONE ? 0 : (pieces[i, j].right == SideType.CONVEX ? 20 : 10))) * pixelsPerUnit);
                        int height = (int)((100 + topMargin + (pieces[i, j].bottom == SideType.NONE ? 0 : (pieces[i, j].bottom == SideType.CONVEX ? 20 : 10))) * pixelsPerUnit);

                        // Clamps boxes that would run past the right or bottom edge of the
                        // picture.
                        if (cropX + width > pic.width)
                        {
                            width = pic.width - cropX;
                        }

                        if (cropY + height > pic.height)
                        {
                            height = pic.height - cropY;
                        }

                        // GetPixels counts y from the bottom, so the top-based cropY is flipped.
                        Color[] colors = pic.GetPixels(cropX, pic.height - cropY - height, width, height);

                        Texture2D texture = new Texture2D(width, height);
                        texture.SetPixels(0, 0, width, height, colors);
                        texture.Apply();

                        // Each piece gets its own texture holding just its crop.
                        r.materials[0].mainTexture = texture;

                        pieces[i, j].pieceObj = instance.gameObject;
                        pieces[i, j].x = i;
                        pieces[i, j].y = j;

                        rowPieces.Add(instance);
                    }
                }
            }

            pieceObjs.Add(rowPieces);
        }
    }

    /// <summary>
    /// Sets the grid size and rebuilds; the new sizes also apply to later calls to Generate().
    /// </summary>
    internal void Generate(int width, int height)
    {
        this.jigsawWidth = width;
        this.jigsawHeight = height;
        Generate();
    }

    void MixPieces()
    {
        foreach (List<Transform> row in pieceObjs)
        {
            foreach (Transform p in row)
            {
                // Each piece goes to a random screen point at least 100 px from every edge, 80
                // units in front of the main camera.
                Vector3 p1 = Camera.main.ScreenToWorldPoint(new Vector3(Random.Range(100, Screen.width - 100), Random.Range(100, Screen.height - 100), 80));
                p.position = new Vector3(p1.x, p1.y, p1.z);
            }
        }
    }
}
