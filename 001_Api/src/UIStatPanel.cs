/*
 * Builds the statistics screen: it gathers answer records per day and game type, then fills a
 * scrolling list with one date row per day, newest on top. Init resets the view and picks a
 * loading path. With the new API it chains a GuessNumber request, homework stats and simulator
 * stats into DisplayStat. With the old API it fires five per-type requests whose callbacks all go
 * through CallbackProcess, which waits until every type has answered. Both paths fill the shared
 * byTypeAndDates, byDates and the two answer totals, which the pie chart, date click and today
 * view read later.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;
using System.Linq;
using Api;
using Api.Types;

public class UIStatPanel : MonoBehaviour
{
    [SerializeField] GameObject itemDatePrefab;
    [SerializeField] GameObject itemSingleDatePrefab;
    [SerializeField] GameObject StatForDay;
    [SerializeField] RectTransform pieChartButton;
    [SerializeField] Sprite[] calculateImages;
    [SerializeField] Sprite[] resultImages;
    [SerializeField] TextMeshProUGUI headerText;
    [SerializeField] ScrollRect userView;
    [SerializeField] RectTransform content;
    [SerializeField] UIPieChart pieChart;

    public Image pieImage;
    public TextMeshProUGUI headerDayText;

    /// <summary>
    /// Looked up through the singletons on every access, so it follows whichever display-data
    /// object the new stat panel holds at that moment.
    /// </summary>
    private UIDisplayData _uIDisplayData => Singleton<UIPrimeController>.I.sorobanNewStatPanel._uIDisplayData;
    /// <summary>
    /// Holds old-API responses per game type; CallbackProcess uses its entry count to tell when all
    /// five requests have answered, so Init must clear it before each new round.
    /// </summary>
    private Dictionary<GameType, StatData[]> data = new Dictionary<GameType, StatData[]>();
    /// <summary>
    /// Maps each day at midnight to per-type counters with three slots, indexed by calculation
    /// method as in DisplayStat; being sorted, UpdateView walks the days oldest first.
    /// </summary>
    private SortedDictionary<DateTime, SortedDictionary<GameType, int[]>> byTypeAndDates = new SortedDictionary<DateTime, SortedDictionary<GameType, int[]>>();  //key - date
    /// <summary>
    /// Maps each day at midnight to every StatItem of that day; on the old API OnDateClick hands
    /// one day's list on, and UpdateDayView looks up today's list.
    /// </summary>
    private SortedDictionary<DateTime, List<StatItem>> byDates = new SortedDictionary<DateTime, List<StatItem>>();

    private int _correctAnswers = 0;//for displaying full data by dates
    private int _incorrectAnswers = 0;//for displaying full data by dates
    /// <summary>
    /// Keeps Init from being added to OnLanguageChange more than once; OnClose clears it after
    /// unsubscribing.
    /// </summary>
    private bool langChangeSubscribed = false;

    /// <summary>
    /// Set by RequestNewStat; on the new API these lists are passed whole to the detail panel and
    /// to the today view.
    /// </summary>
    private List<Statistic> _homeworkStats;
    private List<Statistic> _simulatorStats;

    /// <summary>
    /// Called to open or refresh the panel and again on every language change; it returns the panel
    /// to list mode, removes old rows, empties the old-API buffer, then starts loading.
    /// </summary>
    public void Init()
    {
        if (!langChangeSubscribed)
        {
            Session.OnLanguageChange += Init;
            langChangeSubscribed = true;
        }

        userView.gameObject.SetActive(true);
        pieChart.gameObject.SetActive(false);
        StatForDay.SetActive(false);
        pieChartButton.gameObject.SetActive(true);

        UpdateHeader();
        ClearList();

        data.Clear();

        // The new path zeroes the totals and both day maps before its first request; the old path
        // leaves this to CallbackProcess, which clears them once all five responses are in.
        if (Session.IsNewApi)
        {
            _correctAnswers = 0;
            _incorrectAnswers = 0;
            byTypeAndDates.Clear();
            byDates.Clear();

            Singleton<Session>.I.RequestStatistics(GameType.GuessNumber, RequestNewStat);
        }
        else
        {
            RequestStatistics();
        }
    }

    /// <summary>
    /// Runs the requests one after another: GuessNumber data goes through CallbackProcess first,
    /// then homework stats load, then simulator stats, and DisplayStat runs only after the last one
    /// returns, so both lists are set when it reads them.
    /// </summary>
    void RequestNewStat(StatResponse statResponse)
    {
        CallbackProcess(GameType.GuessNumber, statResponse);

        Api.UserApi.GetStat(statistics =>
        {
            _homeworkStats = statistics;
            Api.UserApi.GetSimulatorStat(simulatorStatistics =>
            {
                foreach (var stat in simulatorStatistics)
                {
                    // Marks each simulator record so DisplayStat files it under slot 2 whatever
                    // its eabacus value.
                    stat.isSimulator = true;
                }
                _simulatorStats = simulatorStatistics;
                DisplayStat();
            });
        });
    }

    /// <summary>
    /// Fires five independent requests that may answer in any order; each callback stores its type
    /// in data before CallbackProcess checks whether all five are present.
    /// </summary>
    private void RequestStatistics()
    {
        Singleton<Session>.I.RequestStatistics(GameType.PlusMinus, PlusMinusCallback);
        Singleton<Session>.I.RequestStatistics(GameType.Plus, PlusCallback);
        Singleton<Session>.I.RequestStatistics(GameType.Minus, MinusCallback);
        Singleton<Session>.I.RequestStatistics(GameType.Multiply, MultCallback);
        Singleton<Session>.I.RequestStatistics(GameType.GuessNumber, GuessNumberCallback);
    }

    /// <summary>
    /// Adds every new-API record to the day maps, one count per record: a simulator record goes to
    /// slot 2, otherwise eabacus picks slot 0 or 1. For example, two homework records on one day,
    /// one with eabacus true and one false, give that type's counters 1, 1, 0 for the day. Each
    /// record also adds one to the correct or incorrect total.
    /// </summary>
    void DisplayStat()
    {
        foreach (var stat in _simulatorStats.Concat(_homeworkStats).ToList())
        {
            var dateTime = stat.GetDayOnly();
            if (!byTypeAndDates.ContainsKey(dateTime))
            {
                byTypeAndDates.Add(dateTime, new SortedDictionary<GameType, int[]>());
            }
            var gameType = stat.GetOldHomeworkType();
            if (!byTypeAndDates[dateTime].ContainsKey(gameType))
            {
                byTypeAndDates[dateTime].Add(gameType, new int[3]);
            }

            // 0 - eabacus, 1 - abacus, 2 - simulator
            int calculateId;
            if (stat.isSimulator)
            {
                calculateId = 2;
            }
            else
            {
                calculateId = stat.eabacus ? 0 : 1;
            }
            byTypeAndDates[dateTime][gameType][calculateId]++;

            if (!byDates.ContainsKey(dateTime))
            {
                byDates.Add(dateTime, new List<StatItem>());
            }

            if (byDates[dateTime] == null)
            {
                byDates[dateTime] = new List<StatItem>();
            }

            if (stat.result)
            {
                _correctAnswers++;
            }
            else
            {
                _incorrectAnswers++;
            }

            // GetAverageTime is divided by 1000, so 2500 becomes a speed of 2.5; the counts are 1
            // or 0 because each record is a single answer.
            var item = new StatItem()
            {
                dateTime = stat.GetDate(),
                gameType = stat.GetOldHomeworkType(),
                capacity = stat.GetCapacity(),
                speed = stat.GetAverageTime() / 1000f,
                correctAnswers = stat.result ? 1 : 0,
                incorrectAnswers = stat.result ? 0 : 1,
                isCorrect = stat.result
            };
            item.calculateId = calculateId;
            byDates[dateTime].Add(item);
        }
        
        // Every GuessNumber item now in byDates, whether it came from CallbackProcess or from the
        // loop above, is copied into _simulatorStats as a new Statistic, so the lists handed on by
        // OnDateClick and UpdateDayView include them.
        if (byDates != null) // for old abak UI
        {
            foreach (var keyDate in byDates)
            {
                foreach (var stat in keyDate.Value)
                {
                    if (stat.gameType == GameType.GuessNumber)
                    {
                        _simulatorStats ??= new List<Statistic>();
                        _simulatorStats.Add(new Statistic(stat));
                    }
                }
            }
        }
        UpdateView();
    }

    //Handle click on Date
    public void UpdateHeader() { headerText.text = Session.GetLanguageString(headerText.gameObject.name); }
    /// <summary>
    /// Shows the chosen day as "&lt; " followed by year-month-day, then opens the detail panel. On
    /// the old API dt must be a key of byDates, because the indexer throws for a missing day; the
    /// overall totals go to NewDataStat on both paths.
    /// </summary>
    public void OnDateClick(DateTime dt)
    {
        headerText.text = "< " + dt.ToString("yyyy-MM-dd");
        if (Session.IsNewApi)
        {
            Singleton<UIPrimeController>.I.GoSorobanNewStatPanel(true, dt, _simulatorStats, _homeworkStats);
        }
        else
        {
            Singleton<UIPrimeController>.I.GoSorobanNewStatPanel(true, School.Mode.Default, byDates[dt]);
        }
        Singleton<NewDataStat>.I.SetAnswers(_correctAnswers, _incorrectAnswers);
    }

    /// <summary>
    /// Draws the all-time share of correct and incorrect answers: 3 correct and 1 incorrect give
    /// parts of 0.75 green and 0.25 red. With no answers at all it returns before touching the
    /// view, which also avoids dividing by zero.
    /// </summary>
    public void OnPieChart()
    {
        float sum = (float)(_correctAnswers + _incorrectAnswers);
        if (sum == 0)
            return;

        userView.gameObject.SetActive(false);
        pieChart.gameObject.SetActive(true);
        pieChartButton.gameObject.SetActive(false);
        pieChart.ResetChart();
        pieChart.AddPart(_correctAnswers / sum, Color.green);
        pieChart.AddPart(_incorrectAnswers / sum, Color.red);
    }

    //Display stat for current day
    public void OnStatForDay()
    {
        // Switches to the today view by hiding the list, the chart and the chart button before
        // UpdateDayView fills it.
        userView.gameObject.SetActive(false);
        pieChart.gameObject.SetActive(false);
        pieChartButton.gameObject.SetActive(false);
        StatForDay.SetActive(true);
        UpdateDayView();
    }

    /// <summary>
    /// On the new API graduates get the simulator records and everyone else the homework records;
    /// ToList passes a new list, and a list not yet loaded is passed as null. On the old API it
    /// passes today's entry in byDates, or null when today has none.
    /// </summary>
    private void UpdateDayView()
    {
        // The current day, not the one last clicked.
        _uIDisplayData.SetDay(DateTime.Today);
        if (Session.IsNewApi)
        {
            _uIDisplayData.UpdateDayView(
                Singleton<Session>.I.IsGraduate
                    ? _simulatorStats?.ToList()
                    : _homeworkStats?.ToList()
            );
        }
        else
        {
            _uIDisplayData.SetDay(byDates.GetValueOrDefault(DateTime.Today));
            _uIDisplayData.UpdateDayView();
        }
    }

    /// <summary>
    /// Unsubscribes Init before leaving so that a closed panel is not rebuilt on a language change;
    /// resetting the flag lets the next Init subscribe again.
    /// </summary>
    public void OnClose()
    {
        if (langChangeSubscribed)
        {
            Session.OnLanguageChange -= Init;
            langChangeSubscribed = false;
        }
        Singleton<UIPrimeController>.I.GoSorobanStatPanel(false);
    }

    /// <summary>
    /// Stores one type's response and, on the old API, returns until all five types are in data; a
    /// repeated response for a type overwrites its entry and does not advance the count. Once ready
    /// it clears the totals and day maps and rebuilds them from every stored type, so the last
    /// callback to arrive does all the aggregation. The field layout of each element depends on the
    /// type.
    /// </summary>
    void CallbackProcess(GameType gameType, StatResponse statResponse)
    {
        data[gameType] = (statResponse != null) ? statResponse.data : null;
        if (data.Count < 5 && Session.IsOldApi) return;

        _correctAnswers = 0;
        _incorrectAnswers = 0;
        byTypeAndDates.Clear();
        byDates.Clear();

        foreach(GameType gType in data.Keys)
        {
            if (data[gType] != null)
            {
                for(int i = 0; i < data[gType].Length; i++) //Cycle by dates in old statistics api
                {
                    var elem = data[gType][i]; //Statistic by date in old statistics api
                    string[] fields = elem.fields; // All fields needed

                    // Multiply layout: field 1 is time in Unix milliseconds, 2 capacity, 3 theme,
                    // 4 speed, 5 answer count, 6 correct flag, 7 calculation method.
                    if (gType == GameType.Multiply)
                    {
                        {
                            // Falls back to the current time when the timestamp does not parse;
                            // otherwise the milliseconds are added to the Unix epoch as UTC and
                            // converted to local time, and the day key then drops the time of day.
                            DateTime elemKey = DateTime.Now;
                            double epochTime;
                            if (double.TryParse(fields[1], out epochTime))
                            {
                                DateTime e = new DateTime(1970, 1, 1);
                                e = DateTime.SpecifyKind(e.AddMilliseconds(epochTime), DateTimeKind.Utc);
                                elemKey = e.ToLocalTime();
                            }
                            var dayKey = new DateTime(elemKey.Year, elemKey.Month, elemKey.Day);

                            if (!byTypeAndDates.ContainsKey(dayKey))
                                byTypeAndDates.Add(dayKey, new SortedDictionary<GameType, int[]>());
                            if (!byTypeAndDates[dayKey].ContainsKey(gType))
                                byTypeAndDates[dayKey].Add(gType, new int[3]);

                            // The non-short-circuit & makes both TryParse calls run, so
                            // calculateId is always assigned even when answerCount fails.
                            if (int.TryParse(fields[5], out var answerCount) & int.TryParse(fields[7], out var calculateId))
                            {
                                // Methods 0 and 1 keep their own slots and any other value lands
                                // in slot 2; for example, method 5 with 4 answers adds 4 to slot
                                // 2. When either parse fails, nothing is added.
                                switch (calculateId)
                                {
                                    case 0:
                                        byTypeAndDates[dayKey][gType][0] += answerCount;
                                        break;
                                    case 1:
                                        byTypeAndDates[dayKey][gType][1] += answerCount;
                                        break;
                                    default:
                                        byTypeAndDates[dayKey][gType][2] += answerCount;
                                        break;
                                }
                            }

                            // A correct flag that is missing, unparsable or 0 counts the whole
                            // answerCount as incorrect; a failed answerCount parse leaves it at 0,
                            // so the totals do not change.
                            bool isCorrect = int.TryParse(fields[6], out int correct) && correct != 0;

                            _correctAnswers += isCorrect ? answerCount : 0;
                            _incorrectAnswers += isCorrect ? 0 : answerCount;

                            if (!byDates.ContainsKey(dayKey))
                                byDates.Add(dayKey, new List<StatItem>());

                            // Speed is parsed with en-US rules, so a dot is the decimal separator
                            // whatever the device culture; a speed that does not parse becomes 0.
                            var speed = float.TryParse(fields[4],
                                System.Globalization.NumberStyles.Float,
                                new System.Globalization.CultureInfo("en-US"), out var fl) ? fl : 0;
                            var item = new StatItem
                            {
                                dateTime = elemKey,
                                gameType = gType,
                                theme = fields[3],
                                capacity = (Capacity) (int.TryParse(fields[2], out var cap) ? cap : 0),
                                speed = speed,
                                correctAnswers = isCorrect ? answerCount : 0,
                                incorrectAnswers = isCorrect ? 0 : answerCount,
                                calculateId = calculateId,
                                isCorrect = isCorrect,
                            };
                            byDates[dayKey].Add(item);
                        }
                    }
                    else if (gType == GameType.GuessNumber)
                    {
                        // GuessNumber layout: field 0 is time, 1 theme, 2 capacity, 3 correct
                        // count, 4 incorrect count, 5 speed; both counts go into slot 2 and feed
                        // the two totals separately.
                        DateTime elemKey = DateTime.Now;
                        double epochTime;
                        if (double.TryParse(fields[0], out epochTime))
                        {
                            DateTime e = new DateTime(1970, 1, 1);
                            e = DateTime.SpecifyKind(e.AddMilliseconds(epochTime), DateTimeKind.Utc);
                            elemKey = e.ToLocalTime();
                        }
                        var dayKey = new DateTime(elemKey.Year, elemKey.Month, elemKey.Day);

                        if (!byTypeAndDates.ContainsKey(dayKey))
                            byTypeAndDates.Add(dayKey, new SortedDictionary<GameType, int[]>());
                        if (!byTypeAndDates[dayKey].ContainsKey(gType))
                            byTypeAndDates[dayKey].Add(gType, new int[3]);

                        if(int.TryParse(fields[3], out var correctCount))
                        {
                            byTypeAndDates[dayKey][gType][2] += correctCount;
                            _correctAnswers += correctCount;
                        }
                        if(int.TryParse(fields[4], out var incorrectCount))
                        {
                            byTypeAndDates[dayKey][gType][2] += incorrectCount;
                            _incorrectAnswers += incorrectCount;
                        }

                        if (!byDates.ContainsKey(dayKey))
                            byDates.Add(dayKey, new List<StatItem>());

                        var speed = float.TryParse(fields[5],
                            System.Globalization.NumberStyles.Float,
                            new System.Globalization.CultureInfo("en-US"), out var fl) ? fl : 0;
                        // One item carries both counts; isCorrect stays false and the method is
                        // fixed at 2.
                        var item = new StatItem
                        {
                            dateTime = elemKey,
                            gameType = gType,
                            theme = fields[1],
                            capacity = (Capacity)(int.TryParse(fields[2], out var cap) ? cap : 0),
                            speed = speed,
                            correctAnswers = correctCount,
                            incorrectAnswers = incorrectCount,
                            calculateId = 2,
                            isCorrect = false,
                        };
                        byDates[dayKey].Add(item);
                    }
                    else
                    {
                        // Layout for the remaining types: field 1 is time, 2 theme, 3 speed, 4
                        // capacity, 5 answer count, 6 correct flag, 7 calculation method.
                        DateTime elemKey = DateTime.Now;
                        double epochTime;
                        if (double.TryParse(fields[1], out epochTime))
                        {
                            DateTime e = new DateTime(1970, 1, 1);
                            e = DateTime.SpecifyKind(e.AddMilliseconds(epochTime), DateTimeKind.Utc);
                            elemKey = e.ToLocalTime();
                        }
                        var dayKey = new DateTime(elemKey.Year, elemKey.Month, elemKey.Day);

                        if (!byTypeAndDates.ContainsKey(dayKey))
                            byTypeAndDates.Add(dayKey, new SortedDictionary<GameType, int[]>());
                        if (!byTypeAndDates[dayKey].ContainsKey(gType))
                            byTypeAndDates[dayKey].Add(gType, new int[3]);

                        if (int.TryParse(fields[5], out var answerCount) & int.TryParse(fields[7], out var calculateId))
                        {
                            switch (calculateId)
                            {
                                case 0:
                                    byTypeAndDates[dayKey][gType][0] += answerCount;
                                    break;
                                case 1:
                                    byTypeAndDates[dayKey][gType][1] += answerCount;
                                    break;
                                default:
                                    byTypeAndDates[dayKey][gType][2] += answerCount;
                                    break;
                            }
                        }

                        if (!byDates.ContainsKey(dayKey))
                            byDates.Add(dayKey, new List<StatItem>());

                        bool isCorrect = int.TryParse(fields[6], out var correct) && correct != 0;

                        _correctAnswers += isCorrect ? answerCount : 0;
                        _incorrectAnswers += isCorrect ? 0 : answerCount;

                        // Unlike the Multiply branch, speed here is parsed with the invariant
                        // culture.
                        var speed = float.TryParse(fields[3], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var fl) ? fl : 0;
                        var item = new StatItem
                        {
                            dateTime = elemKey,
                            gameType = gType,
                            theme = fields[2],
                            capacity = (Capacity)(int.TryParse(fields[4], out var cap) ? cap : 0),
                            speed = speed,
                            correctAnswers = isCorrect ? answerCount : 0,
                            incorrectAnswers = isCorrect ? 0 : answerCount,
                            calculateId = calculateId,
                            isCorrect = isCorrect,
                        };
                        byDates[dayKey].Add(item);
                    }
                }
            }
        }

        Debug.Log("За всё время: " + _correctAnswers);
        // The totals go to NewDataStat on both APIs; on the new API DisplayStat draws the list
        // later, so only the old API draws here.
        Singleton<NewDataStat>.I.SetAnswers(_correctAnswers, _incorrectAnswers);
        if (Session.IsOldApi)
        {
            UpdateView();
        }
    }

    /// <summary>
    /// Sorts each day's items by StatItem's own ordering, then adds one date row per day. Days are
    /// visited oldest first and each row is inserted as the first sibling, so the newest day ends
    /// up at the top. Rows are only ever added, so ClearList must run first, as Init does.
    /// </summary>
    private void UpdateView()
    {
        // сортируем
        foreach (DateTime dateKey in byDates.Keys) {
            byDates[dateKey].Sort();
        }

        foreach (DateTime dateKey in byTypeAndDates.Keys) {
            UIStatDateItem dateItem = AddDateItem(dateKey);
            foreach (GameType type in byTypeAndDates[dateKey].Keys) {
                // Gives each row the three counters of every type seen that day.
                if (byTypeAndDates[dateKey].TryGetValue(type, out var counts))
                    dateItem.UpdateByType(type, counts);
            }   
        }  
    }

    /// <summary>
    /// Each of the five callbacks only tags the response with its game type for CallbackProcess.
    /// </summary>
    void PlusMinusCallback(StatResponse statResponse)
    {
        CallbackProcess(GameType.PlusMinus, statResponse);
    }

    void PlusCallback(StatResponse statResponse)
    {
        CallbackProcess(GameType.Plus, statResponse);
    }

    void MinusCallback(StatResponse statResponse)
    {
        CallbackProcess(GameType.Minus, statResponse);
    }

    void MultCallback(StatResponse statResponse)
    {
        CallbackProcess(GameType.Multiply, statResponse);
    }

    void GuessNumberCallback(StatResponse statResponse)
    {
        CallbackProcess(GameType.GuessNumber, statResponse);
    }

    /// <summary>
    /// GetComponentsInChildren also returns content itself and deeper descendants, and content is
    /// skipped. Each object is detached before Destroy because Destroy takes effect only at the end
    /// of the frame, so the old rows leave the layout at once. The scroll position then returns to
    /// the top.
    /// </summary>
    private void ClearList()
    {
        pieChart.ResetChart();

        RectTransform[] rt = content.GetComponentsInChildren<RectTransform>();
        for (int i = 0; i < rt.Length; i++)
        {
            if (rt[i] == null || rt[i] == content)
                continue;
            rt[i].SetParent(null);
            Destroy(rt[i].gameObject);
        }
        userView.normalizedPosition = new Vector2(0f, 1f);
    }

    /// <summary>
    /// Creates one date row under content and moves it first, so rows added in date order appear
    /// newest first.
    /// </summary>
    private UIStatDateItem AddDateItem(DateTime dateTime)
    {
        GameObject item = Instantiate(itemDatePrefab);
        var dateItem = item.GetComponent<UIStatDateItem>().Init(dateTime); //Method for UIStatDateItem
        item.transform.SetParent(content.transform);
        item.transform.localScale = Vector3.one;
        item.transform.SetAsFirstSibling();
        return dateItem;
    }

    /// <summary>
    /// Builds detail rows for one item; calculateImages is indexed by calculateId, and
    /// resultImages[1] marks correct while [0] marks incorrect. A GuessNumber item gives up to two
    /// rows: 3 correct and 2 incorrect make one row showing 3 with the correct icon and one showing
    /// 2 with the incorrect icon, and a count of 0 gives no row.
    /// </summary>
    private void AddSingleDateItem(StatItem item)
    {
        if(item.gameType == GameType.GuessNumber)
        {
            if (item.correctAnswers > 0)
            {
                GameObject elem = Instantiate(itemSingleDatePrefab);
                elem.GetComponent<UIStatSingleDateItem>().Init(
                    item.dateTime.ToShortTimeString(),
                    (int)item.capacity,
                    Session.GetLanguageString("MiniGameName" + ((int)item.gameType)),
                    item.speed,
                    item.theme,
                    item.correctAnswers,
                    calculateImages[item.calculateId],
                    resultImages[1]
                );
                elem.transform.SetParent(content.transform);
                elem.transform.localScale = Vector3.one;
            }

            if (item.incorrectAnswers > 0)
            {
                GameObject elem = Instantiate(itemSingleDatePrefab);
                elem.GetComponent<UIStatSingleDateItem>().Init(
                    item.dateTime.ToShortTimeString(),
                    (int)item.capacity,
                    Session.GetLanguageString("MiniGameName" + ((int)item.gameType)),
                    item.speed,
                    item.theme,
                    item.incorrectAnswers,
                    calculateImages[item.calculateId],
                    resultImages[0]
                );
                elem.transform.SetParent(content.transform);
                elem.transform.localScale = Vector3.one;
            }
            return;
        }
        
        // Besides GuessNumber, only PlusMinus, Plus, Minus and Multiply get a row; any
        // other type is skipped.
        if (item.gameType != GameType.PlusMinus && item.gameType != GameType.Plus && item.gameType != GameType.Minus && item.gameType != GameType.Multiply)
            return;

        // Every other accepted type gets a single row with the summed count, its result icon
        // chosen by isCorrect.
        GameObject it = Instantiate(itemSingleDatePrefab);
        it.GetComponent<UIStatSingleDateItem>().Init(
            item.dateTime.ToShortTimeString(),
            (int)item.capacity,
            Session.GetLanguageString("MiniGameName" + ((int)item.gameType)),
            item.speed,
            item.theme,
            item.correctAnswers + item.incorrectAnswers,
            calculateImages[item.calculateId],
            resultImages[item.isCorrect ? 1 : 0]
        );
        it.transform.SetParent(content.transform);
        it.transform.localScale = Vector3.one;
    }
}
