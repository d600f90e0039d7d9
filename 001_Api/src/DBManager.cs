/*
 * Keeps the game's local SQLite statistics. On start it copies a bundled database from streaming
 * assets into persistent storage if none is there yet, makes sure both tables exist, and deletes
 * old guess-number rows. Every query method opens its own connection from dbPath, so they only
 * work once Start has set that path. Guess-number results are stored per user key and read back as
 * string rows with localized headers. The Olympic ladder keeps the best row per user and level and
 * returns a whole level ranked. Timestamps are UTC milliseconds since the Unix epoch.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using Mono.Data.Sqlite;
using UnityEngine;
using UnityEngine.Networking;
using Utils;

public class DBManager : Singleton<DBManager>
{
    /// <summary>
    /// Same file name is used for the bundled source in streaming assets and for the writable copy
    /// in persistent data.
    /// </summary>
    private const string fileName = "SoroboomDB.db";

	/// <summary>
	/// Connection string built in Start; stays null until then, so any query made earlier has no
	/// database to open.
	/// </summary>
	private string dbPath;
    private void Awake()
    {
        DontDestroyOnLoad(this);
    }
    /// <summary>
    /// Runs as a coroutine so that reading the bundled file over a web request can be awaited
    /// before the schema is touched.
    /// </summary>
    private IEnumerator Start()
    {
         
        string dbDestination  = Path.Combine(Application.persistentDataPath, fileName);
        
        // The copy in persistent data is what every connection opens, never the bundled file
        // itself.
        dbPath = "URI=file:" + dbDestination;

        // An existing copy is kept as is, so stored statistics survive restarts; only a first run
        // copies the bundled file.
        if (!File.Exists(dbDestination))
        {
            string db_src = Path.Combine(Application.streamingAssetsPath, fileName);
            
            byte[] bytes;
                
            // A URL-style path means the streaming assets cannot be read with File, as inside an
            // Android package, so the bytes are fetched with UnityWebRequest instead.
            if (db_src.Contains("://") || db_src.Contains(":///"))
            {
                UnityWebRequest request = UnityWebRequest.Get(db_src);
                yield return request.SendWebRequest();
                LogHelper.ProcessResponse(request, true);
                bytes = request.downloadHandler.data;
                request.Dispose();
            }
            else
            {    
                bytes = File.ReadAllBytes(db_src);
            }
            


            Debug.Log("Loaded db file");


            // The target folder is created first because File.WriteAllBytes does not create
            // missing directories.
            if(!Directory.Exists(Path.GetDirectoryName(dbDestination)))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(dbDestination));
            }
            File.WriteAllBytes(dbDestination, bytes);
            Debug.Log("Copied db file");
        }
        
        Debug.Log(dbPath);

        // Runs after the copy so the tables exist even if the bundled file lacks them; IF NOT
        // EXISTS makes it a no-op on later starts.
        CreateSchema();

        // Prunes old guess-number rows once per start.
        TruncateStatistics();
    }
    
    public void CreateSchema()
	{
        using (SqliteConnection dbconn = new SqliteConnection(dbPath))
        {
            dbconn.Open(); //Open connection to the database.
            using (SqliteCommand dbcmd = dbconn.CreateCommand())
            {
                dbcmd.CommandType = CommandType.Text;
                // One row per finished guess-number game; Token ties the row to the user key it
                // was played under.
                dbcmd.CommandText = "CREATE TABLE IF NOT EXISTS 'GuessNumber' ('ID' INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT UNIQUE,'Token' TEXT NOT NULL,'PlayTimestamp' INTEGER NOT NULL,'Digits' TEXT NOT NULL,'Capacity' INTEGER NOT NULL,'CorrectAnswers' INTEGER NOT NULL,'IncorrectAnswers' INTEGER NOT NULL,'GameTime' REAL NOT NULL,'ShowTime' REAL NOT NULL)";
                int val = dbcmd.ExecuteNonQuery();
                Debug.Log("Create GuessNumber=" + val);

                // One row per user and level, holding that user's best correct count and play
                // time.
                dbcmd.CommandText = "CREATE TABLE IF NOT EXISTS 'OlympicLadder' ('ID' INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT UNIQUE,'LevelId' INTEGER NOT NULL,'Name' TEXT NOT NULL,'Token' TEXT NOT NULL,'CorrectAnswers' INTEGER NOT NULL,'PlayTime' REAL NOT NULL,'Timestamp' INTEGER NOT NULL)";
                val = dbcmd.ExecuteNonQuery();
                Debug.Log("Create OlympicLadder=" + val);
            }
        }
	}

    public void InsertGameTypes(GameType gameType, StatisticsRequest statReq, Action<bool> callback)
    {
        long timestamp = (long)(DateTime.UtcNow.Subtract(new DateTime (1970, 1, 1))).TotalMilliseconds;
        using (SqliteConnection dbconn = new SqliteConnection(dbPath))
        {
            dbconn.Open();
            using (SqliteCommand dbcmd = dbconn.CreateCommand())
            {
                dbcmd.CommandType = CommandType.Text;
                dbcmd.CommandText = "INSERT INTO " +gameType+ " (token, PlayTimestamp, theme, Capacity, CorrectAnswers, IncorrectAnswers, GameTime, ShowTime) " +
                    "VALUES (@token, @PlayTimestamp, @theme, @capacity, @correctAnswers, @incorrectAnswers, @GameTime, @ShowTime);";

                dbcmd.Parameters.Add(new SqliteParameter
                {
                    ParameterName = "Token",
                    Value = Session.I.UserKey
                });

                dbcmd.Parameters.Add(new SqliteParameter
                {
                    ParameterName = "PlayTimestamp",
                    Value = timestamp
                });

                dbcmd.Parameters.Add(new SqliteParameter
                {
                    ParameterName = "theme",
                    Value = JsonUtility.ToJson(statReq.theme)
                });

                dbcmd.Parameters.Add(new SqliteParameter
                {
                    ParameterName = "theme",
                    Value = JsonUtility.ToJson(statReq.theme)
                });
            }
        }
    }

    public void InsertGuessNumberScore(string digitsStr, int capacity, int correctAnswers, int incorrectAnswers, float gameTime, float showTime) {

        // Nothing is recorded unless the session reports settings as available.
        if(!Session.I.SettingsAvailable)
        {
            return;
        }
        // Milliseconds since 1970-01-01 UTC, e.g. a game finished one second after the epoch is
        // stored as 1000.
        long timestamp = (long)(DateTime.UtcNow.Subtract(new DateTime (1970, 1, 1))).TotalMilliseconds;
        using (SqliteConnection dbconn = new SqliteConnection(dbPath))
        {
            dbconn.Open();
            using (SqliteCommand dbcmd = dbconn.CreateCommand())
            {
                dbcmd.CommandType = CommandType.Text;
                dbcmd.CommandText = "INSERT INTO GuessNumber (Token, PlayTimestamp, Digits, Capacity, CorrectAnswers, IncorrectAnswers, GameTime, ShowTime) VALUES (@Token, @PlayTimestamp, @Digits, @Capacity, @CorrectAnswers, @IncorrectAnswers, @GameTime, @ShowTime);";

                dbcmd.Parameters.Add(new SqliteParameter
                {
                    ParameterName = "Token",
                    Value = Session.I.UserKey
                });

                dbcmd.Parameters.Add(new SqliteParameter
                {
                    ParameterName = "PlayTimestamp",
                    Value = timestamp
                });

                dbcmd.Parameters.Add(new SqliteParameter
                {
                    ParameterName = "Digits",
                    Value = digitsStr
                });

                dbcmd.Parameters.Add(new SqliteParameter
                {
                    ParameterName = "Capacity",
                    Value = capacity
                });

                dbcmd.Parameters.Add(new SqliteParameter
                {
                    ParameterName = "CorrectAnswers",
                    Value = correctAnswers
                });

                dbcmd.Parameters.Add(new SqliteParameter
                {
                    ParameterName = "IncorrectAnswers",
                    Value = incorrectAnswers
                });

                dbcmd.Parameters.Add(new SqliteParameter
                {
                    ParameterName = "GameTime",
                    Value = gameTime
                });

                dbcmd.Parameters.Add(new SqliteParameter
                {
                    ParameterName = "ShowTime",
                    Value = showTime
                });

                // One call inserts exactly one row; the logged value is the affected-row count.
                int val = dbcmd.ExecuteNonQuery();
                Debug.Log("InsertScore=" + val);
                dbcmd.Dispose();
            }
        }
    }

    public StatResponse GetGuessNumberScores(int days)
    {
        // Lower bound of the window: with days = 7 only games from the last seven days, counted
        // back from now, are returned.
        long timestamp = (long)(DateTime.UtcNow.AddDays(-days).Subtract(new DateTime (1970, 1, 1))).TotalMilliseconds;
        List<StatData> datalist = new List<StatData>();

        using (SqliteConnection dbconn = new SqliteConnection(dbPath))
        {
            dbconn.Open();
            using (SqliteCommand dbcmd = dbconn.CreateCommand())
            {
                dbcmd.CommandType = CommandType.Text;
                // Only the current user's rows, newest first.
                dbcmd.CommandText = "SELECT PlayTimestamp, Digits, Capacity, CorrectAnswers, IncorrectAnswers, GameTime, ShowTime FROM GuessNumber WHERE Token=@TokenParam AND PlayTimestamp >= @Timestamp ORDER BY PlayTimestamp DESC;";

                dbcmd.Parameters.Add(new SqliteParameter
                {
                    ParameterName = "TokenParam",
                    Value = Session.I.UserKey
                });

                dbcmd.Parameters.Add(new SqliteParameter
                {
                    ParameterName = "Timestamp",
                    Value = timestamp
                });

                SqliteDataReader reader = dbcmd.ExecuteReader();
                while (reader.Read())
                {
                   
                    // Seven slots match the seven selected columns, in the same order as the
                    // headers built below.
                    object[] values = new object[7];
                    reader.GetValues(values);
                    StatData data = new StatData();
                    data.fields = new string[values.Length];
                    for (int j = 0; j < values.Length; j++)
                    {
                        // Every value is turned into text; PlayTimestamp stays the raw millisecond
                        // number written as digits.
                        data.fields[j] = values[j].ToString();
                    }
                    datalist.Add(data);
                }
                
                reader.Close();
                reader = null;
                dbcmd.Dispose();
            }
            dbconn.Close();
        }

        StatResponse stat = new StatResponse ();
        // Header order must match the SELECT column order, since rows are plain string arrays with
        // no column names.
        stat.headers = new string[] {
            Session.GetLanguageString ("StatHeaderTimeText"), 
            Session.GetLanguageString ("topicGuessNumber"), 
            Session.GetLanguageString ("StatHeaderCapacityText"), 
            Session.GetLanguageString ("correct_message"), 
            Session.GetLanguageString ("incorrect_message"),
            Session.GetLanguageString ("game_time_text"), 
            Session.GetLanguageString ("show_time_text")
        };
        // An empty result gives null, not an empty array, so callers must check for null.
        stat.data = datalist.Count > 0 ? datalist.ToArray () : null;
        return stat;
    }

    public void TruncateStatistics()
    {
        // Cutoff 14 days back; with <= a row exactly at the cutoff is deleted too. Only
        // GuessNumber is pruned, the Olympic ladder is never trimmed here.
        long timestamp = (long)(DateTime.UtcNow.AddDays(-14).Subtract(new DateTime (1970, 1, 1))).TotalMilliseconds;
        using (SqliteConnection dbconn = new SqliteConnection(dbPath))
        {
            dbconn.Open();
            using (SqliteCommand dbcmd = dbconn.CreateCommand())
            {
                dbcmd.CommandText = "DELETE FROM GuessNumber WHERE PlayTimestamp <= @Timestamp";
                dbcmd.Parameters.Add(new SqliteParameter
                {
                    ParameterName = "Timestamp",
                    Value = timestamp
                });

                int val = dbcmd.ExecuteNonQuery();
                Debug.Log("TruncateStatistics=" + val);
                dbcmd.Dispose();
            }
            dbconn.Close();
        }
    }

    /// <summary>
    /// Stores a level result only if it beats the user's stored result for that level, updating the
    /// existing row or inserting the first one.
    /// </summary>
    public void InsertOlympicScore(int levelId, int correctAnswers, float time) {

        long timestamp = (long)(DateTime.UtcNow.Subtract(new DateTime (1970, 1, 1))).TotalMilliseconds;
        using (SqliteConnection dbconn = new SqliteConnection(dbPath))
        {
            dbconn.Open();
            // -1 marks that no stored row for this user and level was found, which leads to an
            // INSERT below.
            int key = -1;
            // Starts true so that, with no stored row, the new result is always written.
            bool betterScore = true;
            using (SqliteCommand dbcmd = dbconn.CreateCommand())
            {
                dbcmd.CommandType = CommandType.Text;
                dbcmd.CommandText = "SELECT ID, CorrectAnswers, PlayTime FROM OlympicLadder WHERE Token=@Token AND LevelId=@LevelId;";

                dbcmd.Parameters.Add(new SqliteParameter
                {
                    ParameterName = "Token",
                    Value = Session.I.UserKey
                });

                dbcmd.Parameters.Add(new SqliteParameter
                {
                    ParameterName = "LevelId",
                    Value = levelId
                });

                SqliteDataReader reader = dbcmd.ExecuteReader();
                while (reader.Read())
                {
                    object[] values = new object[3];
                    reader.GetValues(values);
                    key = int.Parse(values[0].ToString());
                    int tempCorrectAnswers = int.Parse(values[1].ToString());
                    float tempTime = float.Parse(values[2].ToString());

                    // More correct answers wins; on a tie the faster time wins and an equal time
                    // keeps the old row. Stored 8 correct in 30.5: new 8 in 30.5 is rejected, new
                    // 8 in 29 or new 9 in any time replaces it.
                    if (correctAnswers < tempCorrectAnswers || (correctAnswers == tempCorrectAnswers && time >= tempTime))
                    {
                        betterScore = false;
                        break;
                    }
                }
                reader.Close();
                dbcmd.Dispose();
            }

            // Leaving here still disposes the connection through the using block.
            if (!betterScore) {
                return;
            }
            using (SqliteCommand dbcmd = dbconn.CreateCommand())
            {
                dbcmd.CommandType = CommandType.Text;
                // An existing row is overwritten in place, keeping one row per user and level;
                // Name is refreshed from the session each time.
                if (key >= 0) {
                    dbcmd.CommandText = "UPDATE OlympicLadder SET LevelId=@LevelId, Name=@Name, Token=@Token, CorrectAnswers=@CorrectAnswers, PlayTime=@PlayTime, TimeStamp=@TimeStamp WHERE ID=@ID";
                    dbcmd.Parameters.Add(new SqliteParameter
                    {
                        ParameterName = "ID",
                        Value = key
                    });
                } else {
                    dbcmd.CommandText = "INSERT INTO OlympicLadder (LevelId, Name, Token, CorrectAnswers, PlayTime, TimeStamp) VALUES (@LevelId, @Name, @Token, @CorrectAnswers, @PlayTime, @TimeStamp);";
                }
                dbcmd.Parameters.Add(new SqliteParameter
                {
                    ParameterName = "LevelId",
                    Value = levelId
                });

                dbcmd.Parameters.Add(new SqliteParameter
                {
                    ParameterName = "Name",
                    Value = Session.I.UserName
                });

                dbcmd.Parameters.Add(new SqliteParameter
                {
                    ParameterName = "Token",
                    Value = Session.I.UserKey
                });

                dbcmd.Parameters.Add(new SqliteParameter
                {
                    ParameterName = "CorrectAnswers",
                    Value = correctAnswers
                });

                dbcmd.Parameters.Add(new SqliteParameter
                {
                    ParameterName = "PlayTime",
                    Value = time
                });

                dbcmd.Parameters.Add(new SqliteParameter
                {
                    ParameterName = "TimeStamp",
                    Value = timestamp
                });

                int val = dbcmd.ExecuteNonQuery();
                
                Debug.Log("Insert Olympic record=" + val);
                dbcmd.Dispose();
            }
        }
    }

    /// <summary>
    /// Returns every user's row for one level, ranked by most correct answers and then shortest
    /// play time.
    /// </summary>
    public List<object[]> GetOlympicLadder(int levelId)
    {
        List<object[]> datalist = new List<object[]>();
        using (SqliteConnection dbconn = new SqliteConnection(dbPath))
        {
            dbconn.Open();
            using (SqliteCommand dbcmd = dbconn.CreateCommand())
            {
                dbcmd.CommandType = CommandType.Text;
                dbcmd.CommandText = "SELECT Name, CorrectAnswers, PlayTime, TimeStamp FROM OlympicLadder WHERE LevelId=@LevelId ORDER BY CorrectAnswers DESC, PlayTime ASC;";

                dbcmd.Parameters.Add(new SqliteParameter
                {
                    ParameterName = "LevelId",
                    Value = levelId
                });

                SqliteDataReader reader = dbcmd.ExecuteReader();
                while (reader.Read())
                {
                    // Raw column values in the order Name, CorrectAnswers, PlayTime, TimeStamp; no
                    // rows give an empty list rather than null.
                    object[] values = new object[4];
                    reader.GetValues(values);
                    datalist.Add(values);
                }
                reader.Close();
            }
        }
        return datalist;
    }
}
