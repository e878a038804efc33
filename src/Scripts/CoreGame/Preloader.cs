/*
 * On its first Update, instantiates a fixed list of character prefabs from Resources/Characters.
 * It then renders the main camera once into a 32x32 texture while they exist, destroys the
 * instances, and destroys itself. Names with no prefab are skipped.
 */
namespace Assets.Scripts.InGame.CoreGame {

	using System;
	using System.Collections.Generic;
	using ServiceMessages;
	using UnityEngine;

	class Preloader : MonoBehaviour {

		bool loaded;

		List<GameObject> gameObjects = new List<GameObject>();

		void Update() {

			if (!loaded) {

				var toPreload = new List<string>
			{
				"PrincessIronFan",
				"MoonknightB",
				"DangerGirlB",
				"ElementalMage",
				"TRexB",
				"Minion0",
				"Minion1",
				"Minion2",
				"Zeus",
				"DraconianPrince",
				"ArcherGirl",
				"ElementalMage",
				"RobVulcano"
			};

				toPreload.ForEach(o => {
					Preload(o);
				});

				Camera camera = GameObject.FindGameObjectWithTag("MainCamera").GetComponent<Camera>();
				RenderTexture renderTexture = new RenderTexture(32, 32, 16);
				camera.targetTexture = renderTexture;
				camera.Render();
				camera.targetTexture = null;

				foreach (var go in gameObjects) {
					Destroy(go);
				}

				Destroy(gameObject);

				// Destroy takes effect at the end of the frame, so this flag keeps the work from
				// repeating in the meantime.
				loaded = true;
			}

		}

		void Preload(string asset) {
			UnityEngine.Object prefab = Resources.Load("Characters/" + asset);
			if (prefab == null) { return; }
			gameObjects.Add(Instantiate((prefab as GameObject)) as GameObject);
		}
	}
}
