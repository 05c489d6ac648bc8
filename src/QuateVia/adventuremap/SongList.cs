/*
 * Lazily created singleton that reads the song list text on first access to Instance and keeps
 * caption and filename pairs in file order. If the file is missing, the list stays empty.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace QuateVia.adventuremap
{
public class SongList
{
	public struct SongInfo
	{
		public string caption;
		public string filename;

		public override string ToString ()
		{
			return caption + " | " + filename;
		}
	}

	static SongList _instance = null;
	public static SongList Instance
	{
		get 
		{	
			if(_instance == null)
				_instance = new SongList();
			return _instance;
		}
	}

	public static bool HasInstance { get { return _instance != null; } }

	List<SongInfo> songs = new List<SongInfo>();
	const string SONG_LIST_FILE = "sound/songs/songslist.txt";

	private SongList() 
	{
		string songFile = ResourceList.Instance.GetText(SONG_LIST_FILE);
		if(songFile == null)
		{
			return;
		}
		ParseSongs(songFile);
	}

	void ParseSongs(string list)
	{
		using (StringReader reader = new StringReader(list))
		{
			string line = null;
			while((line = reader.ReadLine()) != null)
			{
				line = line.Trim();
				// Blank lines and lines starting with '#' are skipped. Any other line must contain
				// '|', since split[1] is read without a check; for example, "Forest |
				// forest_theme" gives caption "Forest" and filename "forest_theme".
				if(line.Length <= 0 || line.StartsWith("#")) continue;

				string[] split = line.Split('|');
				SongInfo song = new SongInfo();
				song.caption = split[0].Trim();
				song.filename = split[1].Trim();
				songs.Add(song);
			}
		}
	}

	public int GetSongCount() { return songs.Count; }

	public SongInfo GetSongInfo(int index) { return songs[index]; }

}
}
