/*
 * Drives the game selection screen: it switches between standard games and homework, works out
 * which standard game items are available from the session's role and progress, and lays the
 * visible items out in a centred row. GoHomework sends graduates straight on to the standard
 * games. The parameterless ToggleStandard restores the item visibility that matches the last
 * chosen mode.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class GameSelection : Singleton<GameSelection>
{
    public GameSelectionItem[] standardGames;
    public HomeworkController homeworkController;
    public float horizontalItemOffset = 1f;
    public float zOffset = -6.5f;

    public static bool PressHomeworkButton;
    
    bool onHomework;

    public void OnQuit()
    {
        Session.I.LogOut(null,true);
    }

    public void GoStandardGames(){
        onHomework = false;
        // Leaving homework also clears the session's homework flag.
        Session.I.IsHomeworkSet = false;
		Singleton<HomeworkController>.SetInstance(homeworkController);
        homeworkController.gameObject.SetActive(false);
        ToggleStandard(true);
        
        UIPrimeController.I.GoGameTypePanel();
    }

    public void GoHomework(bool init = true)
    {
        onHomework = true;
        homeworkController.gameObject.SetActive(true);
        ToggleStandard(false);
        homeworkController.Init(init);
        // Graduates still get the homework controller initialized but then land on the standard
        // games instead of the homework panel.
        if(Session.I.IsGraduate)
		{
            GoStandardGames();
        }
		else
		{
            UIPrimeController.I.GoHomeworkPanel();
        }        
    }

    /// <summary>
    /// toggle decides whether items are shown; availability is worked out separately per item from
    /// the session.
    /// </summary>
    public void ToggleStandard(bool toggle){

        for (int i = 0; i < standardGames.Length; i++)
        {
            // Empty array slots are skipped.
            if(standardGames[i])
            {
                bool enabled = true;

                if(Session.I.IsTeacher)
				{
                    // Teachers get every item available except index 5.
                    enabled = i != 5;
                }
                else if (Session.I.IsGraduate || Session.I.IsGuest)
				{
                    // Graduates and guests get every item, except index 5 under the old API or for
                    // guests.
                    if(Session.IsOldApi || Session.I.IsGuest)
					{
                        if(i == 5)
						{
                            enabled = false;
                        }
					}
                }
				else
				{                

                    switch (i)
                    {
                            case 0:
                                // 3-3 evaluates to 0, so item 0 needs only MaxTopicId of at least
                                // 0.
                                enabled = Session.I.MaxTopicId >= 3-3;
                                break;

                            case 1:
                                enabled = Session.I.MaxTopicId >= 12;
                                // Once MaxHomeworkId is above 2 it alone decides: MaxTopicId 15
                                // with MaxHomeworkId 5 leaves the item unavailable, while
                                // MaxHomeworkId 12 makes it available.
                                if (Session.I.MaxHomeworkId > 2)
                                    enabled = Session.I.MaxHomeworkId >= 12;
                                break;

                            case 2:
                                enabled = Session.I.MaxTopicId >= 12;
                                if (Session.I.MaxHomeworkId > 2)
                                    enabled = Session.I.MaxHomeworkId >= 12;
                                break;
                        case 3:
                                enabled = Session.I.MaxTopicId >= 53;
                                break;
                        case 5:
                                enabled = Session.I.IsOlympicAvailable;
                                break;
                        default:
                                break;
                    }
				}

                standardGames[i].gameObject.SetActive(toggle);
                standardGames[i].SetAvailability(enabled);
            }
        }

        // Relayout runs after every toggle so the row stays centred on whichever items are now
        // active.
        Sort();
    }

    /// <summary>
    /// Items are centred on zero, horizontalItemOffset apart; for example three items sit at -1, 0
    /// and 1 when the offset is 1.
    /// </summary>
    void Sort(){
        // Index 5's visibility is set here from the session, whatever toggle was, before the
        // active items are counted.
        CheckOlympicAccess();
        var activeItems = standardGames.Where(item => item.gameObject.activeSelf).ToList();

        // With four items and offset 1 the start is -1.5, giving positions -1.5, -0.5, 0.5 and
        // 1.5.
        float startPos = (activeItems.Count * -0.5f + .5f) * horizontalItemOffset;

        for (int i = 0; i < activeItems.Count; i++)
		{
            GameSelectionItem item = activeItems[i];
            float posX = startPos + (i * horizontalItemOffset);
            item.transform.localPosition = new Vector3(posX, 0, zOffset);
        }
    }

    void CheckOlympicAccess(){
        // Item 5 shows only for non-teachers who are on the new API or are guests.
        bool enabled = !Session.I.IsTeacher && (Session.IsNewApi || Session.I.IsGuest);
        standardGames[5].gameObject.SetActive(enabled);
    }

    //███████████████████████████████ C A L L S ███████████████████████████████

    internal void ToggleStandard()
    {
        // Shows the standard items unless the last mode chosen was homework.
        ToggleStandard(!onHomework);
    }
}
