/*
 * Batch tool that works through a fixed table of game types, themes, digit capacities and action
 * counts, requests sequences from Session one at a time, and collects a set number of distinct
 * sequences per row into a text report that it logs and writes to a file. Start launches the Run
 * coroutine on the Session instance; each reply clears a flag in its callback, and the coroutine
 * polls that flag once per frame, so requests never overlap.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;


public class SeqGenerator
{
    /// <summary>
    /// Runs on the Session object because this class is not a MonoBehaviour and cannot start
    /// coroutines itself.
    /// </summary>
    public void Start()
    {
        Singleton<Session>.I.StartCoroutine(Run());
    }

    private IEnumerator Run()
    {
        // Each row is one report section: game type, label, theme id, digit capacity, how many
        // distinct sequences to collect and how many actions per sequence; Opnum is passed through
        // unchanged to the request.
        var holders = new[]
        {
            new { GameType=GameType.Plus, Name="друг 7", ThemeId=2, Capacity=Capacity.One, Count=15, Actions=10, Opnum="" },
            new { GameType=GameType.Plus, Name="друг 6", ThemeId=3, Capacity=Capacity.One, Count=15, Actions=10, Opnum="" },
            new { GameType=GameType.Plus, Name="друг 5", ThemeId=4, Capacity=Capacity.One, Count=15, Actions=10, Opnum="" },
            new { GameType=GameType.Plus, Name="друг 4", ThemeId=5, Capacity=Capacity.One, Count=15, Actions=10, Opnum="" },
            new { GameType=GameType.Plus, Name="друг 3", ThemeId=6, Capacity=Capacity.One, Count=15, Actions=10, Opnum="" },
            new { GameType=GameType.Plus, Name="друг 2", ThemeId=7, Capacity=Capacity.One, Count=15, Actions=10, Opnum="" },
            new { GameType=GameType.Plus, Name="друг 1", ThemeId=8, Capacity=Capacity.One, Count=15, Actions=10, Opnum="" },
            new { GameType=GameType.Minus, Name="друг 7", ThemeId=2, Capacity=Capacity.One, Count=15, Actions=10, Opnum="" },
            new { GameType=GameType.Minus, Name="друг 6", ThemeId=3, Capacity=Capacity.One, Count=15, Actions=10, Opnum="" },
            new { GameType=GameType.Minus, Name="друг 5", ThemeId=4, Capacity=Capacity.One, Count=15, Actions=10, Opnum="" },
            new { GameType=GameType.Minus, Name="друг 4", ThemeId=5, Capacity=Capacity.One, Count=15, Actions=10, Opnum="" },
            new { GameType=GameType.Minus, Name="друг 3", ThemeId=6, Capacity=Capacity.One, Count=15, Actions=10, Opnum="" },
            new { GameType=GameType.Minus, Name="друг 2", ThemeId=7, Capacity=Capacity.One, Count=15, Actions=10, Opnum="" },
            new { GameType=GameType.Minus, Name="друг 1", ThemeId=8, Capacity=Capacity.One, Count=15, Actions=10, Opnum="" },
            new { GameType=GameType.PlusMinus, Name="друг+брат 6", ThemeId=21, Capacity=Capacity.Two, Count=10, Actions=20, Opnum="" },
            new { GameType=GameType.PlusMinus, Name="друг+брат 7", ThemeId=22, Capacity=Capacity.Two, Count=10, Actions=20, Opnum="" },
            new { GameType=GameType.PlusMinus, Name="друг+брат 8", ThemeId=23, Capacity=Capacity.Two, Count=10, Actions=20, Opnum="" },
            new { GameType=GameType.PlusMinus, Name="друг+брат 9", ThemeId=24, Capacity=Capacity.Two, Count=10, Actions=20, Opnum="" },
            new { GameType=GameType.PlusMinus, Name="друг+брат 9", ThemeId=24, Capacity=Capacity.Three, Count=5, Actions=20, Opnum="" },
            new { GameType=GameType.Plus, Name="друг+брат 9", ThemeId=12, Capacity=Capacity.Three, Count=5, Actions=20, Opnum="" },
            new { GameType=GameType.Minus, Name="друг+брат 9", ThemeId=12, Capacity=Capacity.Three, Count=5, Actions=20, Opnum="" }
        };

        var sb = new StringBuilder();

        foreach (var h in holders)
        {
            // Section header built from the type label, row name, capacity, actions and target
            // count.
            sb.AppendLine($"{GameTypeToString(h.GameType)} {h.Name}; Разрядность:{h.Capacity}; Действий: {h.Actions}; Количество: {h.Count}");
            int count = 0;
            var results = new System.Collections.Generic.List<string>();
            // Loops until Count distinct sequences are gathered; a duplicate reply leaves count
            // unchanged, so another request is sent and a row can take more than Count requests.
            while (count < h.Count)
            {
                bool wait = true;
                // Clears the wait flag on any reply, then keeps the joined sequence only if it is
                // new within this row.
                Action<SequenceResponse> onSequenceReceived = response =>
                {
                    wait = false;
                    // Concatenates the returned parts with no separator; for example, parts "5",
                    // "-3" and "2" become "5-32".
                    var seq = response.sequence.Aggregate((s, s1) => s + s1) ?? "";
                    if (!results.Contains(seq))
                    {
                        results.Add(seq);
                        sb.AppendLine("\t" + seq);
                        count++;
                    }
                };

                // Requests one sequence for this row's single theme, with an empty string as the
                // fifth argument.
                Session.I.RequestSorobanSequence(
                new[] { h.ThemeId },
                h.GameType,
                h.Actions,
                h.Capacity,
                "",
                h.Opnum, false, onSequenceReceived);
                // Polls once per frame so the next request is sent only after this reply arrives.
                while (wait)
                {
                    yield return new WaitForEndOfFrame();
                }
            }

            // A blank line separates one row's section from the next.
            sb.AppendLine();
        }

        yield return new WaitForEndOfFrame();

        // The full report is logged and then saved.
        Debug.Log(sb.ToString());

        // Writes the file to the working directory, named with the date.
        File.WriteAllText($"Примеры_{DateTime.Now:dd.MM.yyyy}.txt", sb.ToString());
    }

    /// <summary>
    /// Maps the three generator game types to their report labels; any other type yields an empty
    /// label.
    /// </summary>
    private string GameTypeToString(GameType type)
    {
        switch (type)
        {
            case GameType.PlusMinus:
                return "Дед";
            case GameType.Plus:
                return "Флаш+";
            case GameType.Minus:
                return "Флаш-";
            default: break;
        }
        return "";
    }
}
