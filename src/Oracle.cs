/*
 * Serves regrets, epic regrets and quotes from three CSV assets, with text in column 0 and author
 * in column 1. Once GameInfo has loaded, regrets and quotes each get a shuffled order from a seed
 * stored in GameInfo, so the order repeats across sessions. Getters walk that order using
 * shown-counters kept in GameInfo and advanced on each call, while epic regrets are served in file
 * order. Nothing is loaded until GameInfoLoaded fires.
 */
using System.Collections.Generic;
using UnityEngine;

public class Oracle : Singleton<Oracle>
{
    public TextAsset regretsCSV;
    private string[,] regretsArray;

    public TextAsset epicRegretsCSV;
    private string[,] epicRegretsArray;

    public TextAsset quotesCSV;
    private string[,] quotesArray;


    List<int> regretOrder = new List<int>();
    List<int> quoteOrder = new List<int>();

    public class Quote {
        public string text;
        public string author;
        /// <summary>
        /// Stays -1 until a getter fills it with the row index the text came from.
        /// </summary>
        public int id = -1;
    }

    public class Regret : Quote {
        public bool isEpic;
    }

    private void Awake() {
        GameInfo.GameInfoLoaded += OnGameInfoLoaded;
    }

    private void OnGameInfoLoaded() {
        Init();
    }

    private void Init() {
        LoadCSV();
        BuildOrders();
    }

    private void LoadCSV() {
        regretsArray = CSVReader.SplitCsvGrid(regretsCSV.text);
        epicRegretsArray = CSVReader.SplitCsvGrid(epicRegretsCSV.text);
        quotesArray = CSVReader.SplitCsvGrid(quotesCSV.text);
    }

    private void BuildOrders() {

        // A seed of -1 means none is stored yet, so one from 0 to 255 is picked and saved.
        if (GameInfo.Instance.oracleSeed == -1) {
            GameInfo.Instance.SetOracleSeed(Random.Range(0,256));
        }

        // Reseeding before each shuffle makes each order depend only on the seed and its own row
        // count.
        Random.InitState(GameInfo.Instance.oracleSeed);

        List<int> regretsBuild = new List<int>();
        for (int i = 0; i < regretsArray.GetLength(0); i++) {
            regretsBuild.Add(i);
        }

        // Each pass moves a random remaining row index into the order, e.g. rows {0,1,2} might
        // yield 2, 0, 1.
        while(regretsBuild.Count > 0) {
            int randIndex = Random.Range(0,regretsBuild.Count);
            regretOrder.Add(regretsBuild[randIndex]);
            regretsBuild.RemoveAt(randIndex);
        }

        Random.InitState(GameInfo.Instance.oracleSeed);

        regretsBuild.Clear();
        for (int i = 0; i < quotesArray.GetLength(0); i++) {
            regretsBuild.Add(i);
        }

        while(regretsBuild.Count > 0) {
            int randIndex = Random.Range(0,regretsBuild.Count);
            quoteOrder.Add(regretsBuild[randIndex]);
            regretsBuild.RemoveAt(randIndex);
        }
    }

    public Regret GetRegret() {
        Regret regret;

        int regretIndex = GameInfo.Instance.oracleRegretsShown;

        // The counter keeps growing but wraps here, e.g. 23 shown of 10 rows uses position 3.
        regretIndex %= (regretsArray.GetLength(0));

        int regretIndexShuffled = regretOrder[regretIndex];

        regret = new Regret();
        regret.id = regretIndexShuffled;
        regret.text = regretsArray[regretIndexShuffled,0];
        regret.author = regretsArray[regretIndexShuffled,1];
        regret.isEpic = false;

        GameInfo.Instance.SetRegretsShown(GameInfo.Instance.oracleRegretsShown + 1);


        return regret;
    }


    public Regret GetEpicRegret() {
        Regret epicRegret;

        int epicRegretIndex = GameInfo.Instance.oracleEpicRegretsShown;

        // Epic regrets are not shuffled, so the id is the raw row index.
        epicRegretIndex %= (epicRegretsArray.GetLength(0));

        epicRegret = new Regret();
        epicRegret.id = epicRegretIndex;
        epicRegret.text = epicRegretsArray[epicRegretIndex,0];
        epicRegret.author = epicRegretsArray[epicRegretIndex,1];
        epicRegret.isEpic = true;

        GameInfo.Instance.SetEpicRegretsShown(GameInfo.Instance.oracleEpicRegretsShown + 1);

        return epicRegret;
    }

    public Quote GetQuote() {
        Quote quote;

        int quoteIndex = GameInfo.Instance.oracleQuotesShown;

        quoteIndex %= (quotesArray.GetLength(0));

        int quoteIndexShuffled = quoteOrder[quoteIndex];

        quote = new Quote();
        quote.id = quoteIndexShuffled;
        quote.text = quotesArray[quoteIndexShuffled,0];
        quote.author = quotesArray[quoteIndexShuffled,1];

        GameInfo.Instance.SetQuotesShown(GameInfo.Instance.oracleQuotesShown + 1);


        return quote;
    }
}
