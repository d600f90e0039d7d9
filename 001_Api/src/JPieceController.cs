/*
 * Lets the player lift a jigsaw piece with one click, drag it over surfaces hit by a mouse ray,
 * and drop it with a second click. Lifting clears every link between this piece and the others in
 * the shared Jigsaw grid. Dropping snaps the piece beside any nearby grid piece whose facing side
 * complements its own, and records the link. Each neighbour it snaps to then runs the same check
 * once without going deeper, and only the outermost check asks Jigsaw whether the puzzle is
 * solved.
 */
using UnityEngine;

public class JPieceController : MonoBehaviour
{
    /// <summary>
    /// Layers the drag ray may hit; colliders on other layers are ignored.
    /// </summary>
    public LayerMask mask;
    /// <summary>
    /// True while the piece is lifted and follows the mouse; OnMouseDown toggles it.
    /// </summary>
    public bool drag;
    public bool activeAttach = false;

    void Update()
    {
        if (drag)
        {
            RaycastHit hit;
            if (Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out hit, Mathf.Infinity, mask))
            {
                // Only x and z follow the hit point; the height set when the piece was lifted is
                // kept, so the piece stays one unit above where it rested.
                transform.position = new Vector3(hit.point.x, transform.position.y, hit.point.z);
            }
        }
    }

    private void OnMouseDown()
    {
        if (!drag)
        {
            // A lifted piece leaves the pieces it was attached to; the drop attaches it anew.
            Piece p = Jigsaw.Instance.GetPieceByGameObject(gameObject);
            // Links are one-way fields, so both the other pieces' links to this piece and this
            // piece's own links have to be cleared.
            foreach (Piece lp in Jigsaw.Instance.Pieces)
            {
                if (lp.topConnect == p) lp.topConnect = null;
                if (lp.rightConnect == p) lp.rightConnect = null;
                if (lp.bottomConnect == p) lp.bottomConnect = null;
                if (lp.leftConnect == p) lp.leftConnect = null;
            }
            p.topConnect = p.rightConnect = p.bottomConnect = p.leftConnect = null;
            // Lifted one unit while dragging; the drop lowers it by the same amount before
            // snapping.
            transform.position += Vector3.up;
            drag = true;
        }
        else
        {
            transform.position -= Vector3.up;
            drag = false;
            // true makes this the outermost check, so the neighbours recheck and the solved state
            // is tested.
            CheckAttachments(true);
        }
    }

    /// <summary>
    /// Tests this piece against every grid piece within distance 13. Where one lies off to a single
    /// side, it snaps beside that piece and links to it if the facing sides fit. With firstLevel
    /// true, each snapped neighbour reruns this with false, so links get set from both sides but
    /// the recursion stops after one level.
    /// </summary>
    public void CheckAttachments(bool firstLevel)
    {
        Piece p = Jigsaw.Instance.GetPieceByGameObject(gameObject);

        Piece[,] grid = Jigsaw.Instance.Pieces;
        int ubound0 = grid.GetUpperBound(0);
        int ubound1 = grid.GetUpperBound(1);

        for (int i = grid.GetLowerBound(0); i <= ubound0; i++)
        {
            for (int j = grid.GetLowerBound(1); j <= ubound1; j++)
            {
                Piece lp = grid[i, j];

                // Pieces within 13 units are candidates; this piece is skipped by comparing game
                // objects.
                if ((lp.pieceObj != p.pieceObj) && Vector3.Distance(transform.position, lp.pieceObj.transform.position) <= 13)
                {
                    int x = 0;
                    int z = 0;

                    // Offsets within ±3 count as aligned on that axis. Example: this piece at x =
                    // 0 and lp at x = 10 gives 0 < 7, so x = 1 and lp lies on this piece's right.
                    if (transform.position.x < lp.pieceObj.transform.position.x - 3)
                    {
                        x = 1;
                    }
                    else if (transform.position.x > lp.pieceObj.transform.position.x + 3)
                    {
                        x = -1;
                    }

                    if (transform.position.z < lp.pieceObj.transform.position.z - 3)
                    {
                        z = 1;
                    }
                    else if (transform.position.z > lp.pieceObj.transform.position.z + 3)
                    {
                        z = -1;
                    }

                    if (x != 0 || z != 0)
                    {
                        // Only a neighbour offset along exactly one axis is used; diagonal ones,
                        // and ones within 3 units on both axes, are passed over.
                        if (!(x != 0 && z != 0))
                        {
                            if (x > 0)
                            {
                                // Facing sides fit when their values sum to 3, the rule Generate
                                // uses for neighbouring cells; for example, a right side of 1 fits
                                // a left side of 2.
                                if ((int)p.right == 3 - (int)lp.left)
                                {
                                    // Snaps 9.9 units left of lp at height 0; later iterations
                                    // measure from this new position.
                                    transform.position = new Vector3(lp.pieceObj.transform.position.x - 9.9f, 0, lp.pieceObj.transform.position.z);
                                    p.rightConnect = lp;

                                    if (firstLevel)
                                    {
                                        // Lets lp link back to this piece from its own side; false
                                        // stops lp from recursing again or testing for completion.
                                        p.rightConnect.pieceObj.GetComponent<JPieceController>().CheckAttachments(false);
                                    }
                                }
                            }
                            else if (x < 0)
                            {
                                if ((int)p.left == 3 - (int)lp.right)
                                {
                                    transform.position = new Vector3(lp.pieceObj.transform.position.x + 9.9f, 0, lp.pieceObj.transform.position.z);
                                    p.leftConnect = lp;

                                    if (firstLevel)
                                    {
                                        p.leftConnect.pieceObj.GetComponent<JPieceController>().CheckAttachments(false);
                                    }
                                }
                            }

                            if (z > 0)
                            {
                                if ((int)p.top == 3 - (int)lp.bottom)
                                {
                                    transform.position = new Vector3(lp.pieceObj.transform.position.x, 0, lp.pieceObj.transform.position.z - 9.9f);
                                    p.topConnect = lp;

                                    if (firstLevel)
                                    {
                                        p.topConnect.pieceObj.GetComponent<JPieceController>().CheckAttachments(false);
                                    }
                                }
                            }
                            else if (z < 0)
                            {
                                if ((int)p.bottom == 3 - (int)lp.top)
                                {
                                    transform.position = new Vector3(lp.pieceObj.transform.position.x, 0, lp.pieceObj.transform.position.z + 9.9f);
                                    p.bottomConnect = lp;

                                    if (firstLevel)
                                    {
                                        p.bottomConnect.pieceObj.GetComponent<JPieceController>().CheckAttachments(false);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        activeAttach = false;

        if (firstLevel)
        {
            // Only the outermost call tests the whole puzzle, after all links from this drop are
            // set.
            Jigsaw.Instance.CheckFinish();
        }
    }
}
