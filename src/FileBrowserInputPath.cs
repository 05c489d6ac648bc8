/*
 * Drives a path-entry panel for the file browser. Opening the panel prefills the field with the
 * browser's displayed path, and applying it navigates the browser to the typed directory.
 */
using System.IO;
using System;
using UnityEngine.UI;
using UnityEngine;

public class FileBrowserInputPath : MonoBehaviour {

    [SerializeField]
    private InputField pathInputField;
    [SerializeField]
    private FileBrowser browser;

    private String oldInputPath = String.Empty;

    public String InputPath {
        get { return pathInputField.text; }
        set { pathInputField.text = value; }
    }

    public void ApplyPath() {
        // Ignores empty input and input identical to what the field held before the last OpenPanel
        // overwrote it.
        if( !String.IsNullOrEmpty( InputPath ) && !String.Equals( oldInputPath, InputPath ) ) {
            DirectoryInfo directory = new DirectoryInfo( InputPath );
            browser.ShowDirectory(directory);
        }
    }

    public void OpenPanel() {
        // The previous text is saved first, because the next line overwrites the field.
        oldInputPath = InputPath;
        InputPath = browser.currentDirText.text;
        gameObject.SetActive( true );
    }

    public void ClosePanel() {
        gameObject.SetActive( false );
    }
}
