/*
 * A modal folder picker built from a prefab loaded from Resources. ShowFileBrowser instantiates
 * it, registers the selection and cancel callbacks, sets the listing mode and shows the starting
 * directory. Each listing reuses a pool of row buttons, one per entry plus a leading back row
 * inside a directory; directory rows navigate on click, while file rows are shown disabled.
 * currentDirectory is shared by navigation, folder creation and selection, and it is null while
 * drives are listed. SelectFolder and Cancel notify their listeners and then destroy the browser.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections.Generic;
using TMPro;
using QuateVia.files;
using UnityEngine.UI;

using Debug = UnityEngine.Debug;
using DirectoryInfo = System.IO.DirectoryInfo;
using FileInfo = System.IO.FileInfo;
using FileAttributes = System.IO.FileAttributes;

public class FileBrowser : MonoBehaviour {

    public delegate void DirectorySelectedDelegate(DirectoryInfo directory);
    /// <summary>
    /// Receives currentDirectory when SelectFolder runs, just before the browser is destroyed.
    /// </summary>
    public event DirectorySelectedDelegate directorySelectedListeners;
    /// <summary>
    /// Raised by Cancel, which Escape also triggers when the new-folder panel is hidden.
    /// </summary>
    protected event QuateVia.DefaultDelegate canceledListeners;

    /// <summary>
    /// Chooses which entries SetupDirButtons lists. FilesOnly lists no back row and no
    /// subdirectories, and files are listed only for FilesOnly and FilesAndDirectories.
    /// </summary>
    public enum FileListType {FilesOnly, DirectoriesOnly, FilesAndDirectories }

    public Button okButton;
    public Button newFolderButton;
    public GameObject folderButtonPrefab;

    /// <summary>
    /// Cached parts of one pooled row. The icon is taken from the prefab's first child and the
    /// label from its second.
    /// </summary>
    protected class FolderButton {
        public GameObject gameObject;
        public Button button;
        public TextMeshProUGUI text;
        public Image icon;
    }

    /// <summary>
    /// Null while the drive list is shown; GoUp then stays on the drive list.
    /// </summary>
    private DirectoryInfo currentDirectory;
    /// <summary>
    /// Rows in creation order. Rows beyond the current listing are deactivated rather than
    /// destroyed, so later listings can reuse them.
    /// </summary>
    private List<FolderButton> folderButtons = new List<FolderButton>();

    public TextMeshProUGUI currentDirText;
    public InputField newFolderName;

    public AudioSource errorSound;
    public RectTransform contentPanel;
    public GameObject newFolderCanvas;
    public TextMeshProUGUI titleText;
    public Sprite folderIcon;
    public Sprite fileIcon;
    public Sprite backIcon;

    private FileListType fileListType;

    /// <summary>
    /// Expects a FileBrowserCanvas prefab under a Resources folder whose hierarchy holds a
    /// FileBrowser with titleText assigned. Listeners and the list type are set before Show builds
    /// the first listing.
    /// </summary>
    public static void ShowFileBrowser(string title, DirectoryInfo defaultDirectory, FileListType listType, DirectorySelectedDelegate selectedListener, QuateVia.DefaultDelegate canceledListener) {
        GameObject browserResource = Resources.Load("FileBrowserCanvas") as GameObject;
        GameObject browserCanvasObject = Instantiate(browserResource);
        FileBrowser fileBrowser = browserCanvasObject.GetComponentInChildren<FileBrowser>();
        fileBrowser.titleText.text = title;

        fileBrowser.directorySelectedListeners += selectedListener;
        fileBrowser.canceledListeners += canceledListener;
        fileBrowser.fileListType = listType;
        fileBrowser.Show(defaultDirectory);
    }

    /// <summary>
    /// The Escape handler is subscribed only while this component is enabled, and it is removed
    /// again in OnDisable.
    /// </summary>
    void OnEnable() {
        GInput.OnEscapePressedEvent += OnEscPressed;
    }

    void OnDisable() {
        GInput.OnEscapePressedEvent -= OnEscPressed;
    }

    /// <summary>
    /// Falls back to the drive list when no directory is given, or when the existence check or
    /// creation throws.
    /// </summary>
    private void Show(DirectoryInfo directory) {
        if (directory != null) {
            // Older versions of Unity don't update Exists property
            // Even if the file has been deleted, this will return true
            // Actually trying to read from the directory will throw an exception
            try {
                if (!directory.Exists) {
                    // Directory may have been deleted, create it
                    directory.Create();
                    // Reloads the cached state so the newly created directory is seen as existing.
                    directory.Refresh();
                }
                ShowDirectory(directory);
            }
            catch {
                ListDrives();
            }
        } else {
            ListDrives();
        }
    }

    private void ListDrives() {
        // Each drive root becomes a row. Passing null files and isRoot true gives no file rows and
        // no back row, and skips the hidden/system filter.
        string[] drives = System.IO.Directory.GetLogicalDrives();
        currentDirectory = null;
        DirectoryInfo[] drivesList = new DirectoryInfo[drives.Length];
        for (int i = 0; i < drives.Length; i++) {
            drivesList[i] = new DirectoryInfo(drives[i]);
        }
        SetupDirButtons(drivesList, null, true);
        okButton.interactable = false;
        newFolderButton.interactable = false;
        currentDirText.text = "Volumes";
    }

    private void AddClickListener(Button button, DirectoryInfo directory) {
        // A reused row still holds the listener from its previous entry; clearing it makes a click
        // navigate only to the current directory.
        button.onClick.RemoveAllListeners();
        button.onClick.AddListener(delegate {
            ShowDirectory(directory);
        });
    }

    /// <summary>
    /// When reading the directory throws, for example because access is denied, it plays the error
    /// sound and leaves both the listing and currentDirectory unchanged. Otherwise it lists the
    /// directory and enables OK and New Folder only if FileOperations reports the directory
    /// writable.
    /// </summary>
    protected internal void ShowDirectory(DirectoryInfo directory) {
        DirectoryInfo[] subDirs = null;
        FileInfo[] files = null;
        try {
            subDirs = directory.GetDirectories();
            files = directory.GetFiles();
        } catch {
            // Trying to access "Recent" folder on Windows
            errorSound.Play();
            Debug.Log("No access to " + directory.FullName);	
            return;
        }

        // Assigned only after both reads have succeeded.
        currentDirectory = directory;
        SetupDirButtons(subDirs, files, false);

        bool writable = FileOperations.CheckWriteAccess(directory);

        if( !writable ) {
            Debug.Log(currentDirectory.FullName + " is readonly");
        }

        okButton.interactable = (writable);
        newFolderButton.interactable = (writable);

        currentDirText.text = currentDirectory.FullName;
    }

    /// <summary>
    /// Fills rows in order: back row, then visible subdirectories, then visible files, taking
    /// pooled rows by index and creating new ones when the pool runs out. Example: with a pool of
    /// 5, a back row and 2 folders fill indexes 0 to 2, and rows 3 and 4 are hidden.
    /// </summary>
    private void SetupDirButtons(DirectoryInfo[] subDirs, FileInfo[] files, bool isRoot) {
        // Pool size before this listing. Rows created during it lie at or past this index, so the
        // hiding loop never reaches them.
        int poolSize = folderButtons.Count;
        int numElems = 0;

        if (!isRoot && fileListType != FileListType.FilesOnly) {
            FolderButton folderButton;

            if (poolSize > 0) {
                // The back row always takes index 0 of the pool.
                folderButton = folderButtons[0];
            } else {
                folderButton = CreateNewButton();
            }

            folderButton.text.text = "...";
            folderButton.icon.sprite = backIcon;
            folderButton.button.onClick.RemoveAllListeners();
            folderButton.button.onClick.AddListener(delegate {
                GoUp();
            });
            folderButton.gameObject.SetActive(true);

            ++numElems;
        }

        if (fileListType != FileListType.FilesOnly) {
            foreach (DirectoryInfo directory in subDirs) {
                // Skips entries that no longer exist after GetDirectories returned.
                if (directory == null || !directory.Exists) {
                    continue;
                }
                // Hidden and system folders are filtered only below the drive list, so drive roots
                // with those attributes still appear.
                if (!isRoot && ((directory.Attributes & FileAttributes.Hidden) == FileAttributes.Hidden || (directory.Attributes & FileAttributes.System) == FileAttributes.System)) {
                    continue;
                }

                FolderButton folderButton;
                if (numElems < poolSize) {
                    folderButton = folderButtons[numElems];
                } else {
                    folderButton = CreateNewButton();
                }
                InitDirectoryButton(folderButton, directory);
                ++numElems;
            }
        }

        if (fileListType == FileListType.FilesOnly || fileListType == FileListType.FilesAndDirectories) {
            // files is null for the drive list, so no file rows appear there.
            if (files != null) {
                foreach (FileInfo file in files) {
                    if (file == null || !file.Exists) {
                        continue;
                    }
                    if ((file.Attributes & FileAttributes.Hidden) == FileAttributes.Hidden || (file.Attributes & FileAttributes.System) == FileAttributes.System) {
                        continue;
                    }

                    FolderButton folderButton;
                    // numElems continues from the directory rows, so file rows come after them in
                    // the pool.
                    if (numElems < poolSize) {
                        folderButton = folderButtons[numElems];
                    } else {
                        folderButton = CreateNewButton();
                    }
                    InitFileButton(folderButton, file);
                    ++numElems;
                }
            }
        }

        for (int i = numElems; i < poolSize; ++i) {
            // Hides the leftover rows from a longer previous listing.
            folderButtons[i].gameObject.SetActive(false);
        }

        // Forces an immediate canvas update so the content panel lays out the new rows in this
        // frame.
        Canvas.ForceUpdateCanvases();
    }

    private FolderButton CreateNewButton() {
        GameObject newFolderButtonObject = Instantiate(folderButtonPrefab);
        // Passing false keeps the prefab's local layout values instead of preserving its world
        // position under the panel.
        newFolderButtonObject.transform.SetParent(contentPanel, false);

        FolderButton folderButton = new FolderButton();
        folderButton.button = newFolderButtonObject.GetComponent<Button>();
        // Depends on the prefab's child order: an Image first and a TextMeshProUGUI second.
        folderButton.icon = newFolderButtonObject.transform.GetChild(0).GetComponent<Image>();
        folderButton.text = newFolderButtonObject.transform.GetChild(1).GetComponent<TextMeshProUGUI>();
        folderButton.gameObject = newFolderButtonObject;

        folderButtons.Add(folderButton);

        return folderButton;
    }

    private void InitDirectoryButton(FolderButton folderObject, DirectoryInfo directory) {
        folderObject.text.text = directory.Name;
        folderObject.icon.sprite = folderIcon;
        folderObject.button.interactable = true;
        AddClickListener(folderObject.button, directory);
        folderObject.gameObject.SetActive(true);
    }

    private void InitFileButton(FolderButton folderObject, FileInfo file) {
        folderObject.text.text = file.Name;
        folderObject.icon.sprite = fileIcon;
        // File rows cannot be clicked; a listener left from an earlier use as a directory row
        // cannot fire while the row is non-interactable.
        folderObject.button.interactable = false;
        folderObject.gameObject.SetActive(true);
    }


    /// <summary>
    /// From the drive list, or from a drive root whose Parent is null, this shows the drive list.
    /// </summary>
    public void GoUp() {
        if (currentDirectory == null || currentDirectory.Parent == null) {
            ListDrives();
        } else {
            ShowDirectory(currentDirectory.Parent);
        }
    }

    public void CreateFolder() {
        Debug.Log("Create folder " + newFolderName.text);
        // Creates the subdirectory under the current directory, then rebuilds the listing so the
        // new folder appears.
        currentDirectory.CreateSubdirectory(newFolderName.text);
        ShowDirectory(currentDirectory);
    }

    /// <summary>
    /// The OK button is disabled on the drive list and for read-only directories, so a selection
    /// made through it passes a writable directory.
    /// </summary>
    public void SelectFolder() {
        if (directorySelectedListeners != null) {
            directorySelectedListeners(currentDirectory);
        }
        Close();
    }

    public void Cancel() {
        if (canceledListeners != null) {
            canceledListeners();
        }
        Close();
    }

    private void Close() {
        // Destroys the object carrying this component, then lets Unity free assets that are no
        // longer referenced.
        Destroy(gameObject);
        Resources.UnloadUnusedAssets();
    }

    /// <summary>
    /// Escape first closes an open new-folder panel; only a second press cancels the browser.
    /// </summary>
    private bool OnEscPressed() {
        if( newFolderCanvas.activeSelf ) {
            newFolderCanvas.SetActive(false);
        }
        else {
            Cancel();
        }

        return true;
    }

}
