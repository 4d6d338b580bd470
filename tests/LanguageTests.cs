/*
 * Covers language lookup: TextManager shows the text for its key in the column CSVManger currently
 * has selected. The language table needs three language columns that each fill every key used by
 * the app. Loading another table replaces it fully. New project names take the localized word plus
 * the next number.
 */
using System;
using System.IO;
using BLE.Manager;
using CSV;
using Data.UserData;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class LanguageTests : AppTest
{
    static readonly string[] keys = {
        "Action", "BLE connected", "BLE disconnect", "Cancle", "Custom", "Default", "Delay", "Delete Action Confirm",
        "Delete Macro Confirm", "Delete Project Confirm", "HTP_Action_Delete", "HTP_Macro_Delete", "Interrupt", "Joystick",
        "LanguageName", "Load project Successfully", "Load project timeout", "LoadToChipFail", "LoadToChipSuccessfully",
        "Loading project", "LoadingToChip", "Macro", "Multi Selection", "NO", "Project", "Single Selection",
        "Uninterrupted", "Use time", "YES" };

    [Fact]
    public void TextManagerShowsItsKeyInTheChosenLanguage()
    {
        GameObject label = new GameObject("Text");
        // The object is inactive when the components are added, so the key can be set before
        // activation lets TextManager fill the Text.
        label.SetActive(false);
        label.AddComponent<Text>();
        TextManager tm = label.AddComponent<TextManager>();
        tm.mLanguageKey = "Project";
        label.SetActive(true);
        // Without a column having been chosen, the table's default column gives this text.
        Assert.Equal("专案", label.GetComponent<Text>().text);

        CSVManger.GetInstance().mColIndex = 3;
        // After mColIndex changes, the text is refreshed only by updateLanguage. setLanguageKey,
        // by contrast, updates it at once.
        tm.updateLanguage();
        Assert.Equal("Project", label.GetComponent<Text>().text);
        tm.setLanguageKey("Joystick");
        Assert.Equal("Joystick", label.GetComponent<Text>().text);
    }

    [Fact]
    public void TableHasEveryKeyInEveryLanguage()
    {
        CSVManger csv = CSVManger.GetInstance();
        Assert.True(csv.LoadFile("Language/Language"));
        // There are four columns: the key plus three languages. The row count is one more than the
        // key count.
        Assert.Equal(4, csv.getColNum());
        Assert.Equal(keys.Length + 1, csv.getRowNum());
        Assert.Equal("LanguageName", csv.GetString(1, 0));
        for (int col = 1; col <= 3; col++)
        {
            csv.mColIndex = col;
            foreach (string key in keys) Assert.False(string.IsNullOrEmpty(csv.GetStringByKey(key)), key + " in column " + col);
        }
        Assert.Equal("Yes", csv.GetStringByKey("YES"));
        // A key that is missing yields an empty string, not null.
        Assert.Equal(string.Empty, csv.GetStringByKey("No such key"));
    }

    [Fact]
    public void AnotherTableReplacesTheFirstToItsLastCharacter()
    {
        string folder = Path.Combine(AppContext.BaseDirectory, "Resources", "Tables");
        Directory.CreateDirectory(folder);
        // The file has no trailing newline, so the last cell "three" also shows that the final
        // field is read to its end.
        File.WriteAllText(Path.Combine(folder, "Other.csv"), "Key,A,B,C\nOnly,one,two,three");
        CSVManger csv = CSVManger.GetInstance();
        csv.LoadFile("Language/Language");
        Assert.True(csv.LoadFile("Tables/Other"));
        Assert.Equal(2, csv.getRowNum());
        csv.mColIndex = 3;
        Assert.Equal("three", csv.GetStringByKey("Only"));
        // After the second load, keys from the language table can no longer be found.
        Assert.Equal(string.Empty, csv.GetStringByKey("Project"));
    }

    [Fact]
    public void NewProjectsGetTheLocalizedNameWithTheNextNumber()
    {
        Add<BLEScript>("BLEManager");
        CSVManger.GetInstance().LoadFile("Language/Language");
        CSVManger.GetInstance().mColIndex = 3;
        // Numbering goes on across projects and across a language switch, so the third name is 3
        // in column 2's wording.
        Assert.Equal("Project1", UserData.getInstance().createNewProject().projectName);
        Assert.Equal("Project2", UserData.getInstance().createNewProject().projectName);
        CSVManger.GetInstance().mColIndex = 2;
        Assert.Equal("專案3", UserData.getInstance().getNextProjectName());
    }
}
