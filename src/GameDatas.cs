using UnityEngine;
using UnityEngine.SceneManagement;
using System.IO;
using System.Xml.Serialization;

namespace TQSerialization {

	/// <summary>
	/// The saved game: a file in Application.persistentDataPath holding the scene to continue in.
	/// </summary>
	public static class GameDatas {

		public class Datas{
			// A new game starts in the scene at build index 2.
			public int sceneID = 2;
		}

		static string SavePath{
			get { return Path.Combine(Application.persistentDataPath, "SavedGame.xml"); }
		}

		public static bool SavedGameExists(){
			return File.Exists(SavePath);
		}

		public static void SaveGame(){
			Datas d = new Datas();
			d.sceneID = SceneManager.GetActiveScene().buildIndex;
			Directory.CreateDirectory(Application.persistentDataPath);
			using(FileStream f = File.Create(SavePath))
				new XmlSerializer(typeof(Datas)).Serialize(f, d);
		}

		public static Datas LoadGame(){
			using(FileStream f = File.OpenRead(SavePath))
				return (Datas)new XmlSerializer(typeof(Datas)).Deserialize(f);
		}
	}
}
