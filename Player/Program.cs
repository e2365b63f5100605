using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// The start: does Unity's part and no more. It builds each scene's root objects when the scene
/// loads, presses the character screen's Play for an endless run with character 0, closes the
/// achievements shown before the run, and advances the game for a fixed span of game time with
/// scripted keys (walk, jump), then prints a summary read from the game's objects.
/// Usage: dotnet run --project Player [seconds]
/// </summary>
public static class Program
{
    const float Step = 1f / 60f;

    public static void Main(string[] args)
    {
        float seconds = args.Length > 0 ? float.Parse(args[0], CultureInfo.InvariantCulture) : 20f;
        EngineHost.Reset();
        SceneManager.sceneLoaded += (scene, mode) => Scenes.Build(scene.name);

        GameManager.Instance.SetStarter(0);
        GameManager.Instance.StartNewEndlessGame();

        // Walk right, turning round whenever a second of walking gained no ground; jump for a
        // quarter second every two seconds, from the ground (so a drop through a floor door is
        // not undone by a jump in the air).
        float direction = 1, lastX = 0, checkAt = 1;
        bool achievementsClosed = false;
        for (float t = 0; t < seconds; t += Step)
        {
            // The achievements shown before the run are closed once they open.
            GameObject popup = achievementsClosed ? null : GameObject.Find("CanvasTransition");
            if (popup != null && popup.transform.Find("Popup/PreAchievements").gameObject.activeInHierarchy)
            {
                GameObject.Find("CanvasUI").GetComponent<PreAchievementsHandler>().ClosePopup();
                achievementsClosed = true;
            }
            GameObject walker = GameObject.FindGameObjectWithTag("Player");
            if (walker != null && t >= checkAt)
            {
                if (Mathf.Abs(walker.transform.position.x - lastX) < 0.5f)
                {
                    direction = -direction;
                }
                lastX = walker.transform.position.x;
                checkAt = t + 1;
            }
            Input.SetKey(KeyCode.RightArrow, direction > 0);
            Input.SetKey(KeyCode.LeftArrow, direction < 0);
            Input.SetKey(KeyCode.Space, t % 2f < 0.25f && (Input.GetKey(KeyCode.Space) || walker == null || walker.GetComponent<CollisionControl2D>().FrameCollisions.below));
            EngineHost.Step(Step);
            CountEnemyActivity();
        }

        GameManager game = GameManager.Instance;
        GameObject leader = GameObject.FindGameObjectsWithTag("Player").FirstOrDefault();
        GameObject stage = GameObject.Find("GameStage");
        Entity entity = leader != null ? leader.GetComponent<Entity>() : null;
        Console.WriteLine("---- after " + seconds + " s of game time");
        Console.WriteLine("scene:   " + SceneManager.GetActiveScene().name);
        Console.WriteLine("level:   " + game.CurrentLevel + " (" + game.Mode + ")");
        Console.WriteLine("rooms:   " + (stage != null ? stage.GetComponentsInChildren<RoomBehaviour>().Length : 0));
        Console.WriteLine("player:  " + (leader != null ? leader.name + " at " + leader.transform.position : "none active"));
        Console.WriteLine("health:  " + (entity != null ? entity.GetHealth() + "/" + entity.health : "-"));
        Console.WriteLine("coins:   " + game.CurrentScore);
        Console.WriteLine("achievements shown before the run: " + GameObject.Find("CanvasTransition").transform.Find("Popup/PreAchievements/Viewport/Content").childCount);
        GameObject[] enemies = GameObject.FindGameObjectsWithTag("Enemy");
        Console.WriteLine("enemies: " + enemies.Length + " about, " + enemies.Count(e => e.GetComponent<Entity>().GetHealth() < e.GetComponent<Entity>().health)
            + " hurt, " + AchievementManager.Instance.GetAchievements()["Eliminate"].progress + " killed");
        Console.WriteLine("enemy moves and shots: " + _enemyTravel.ToString("0.0", CultureInfo.InvariantCulture) + " units walked or flown, "
            + _enemyShots.Count + " shots, alien hurt " + _aliensHurt + " times");
        Console.WriteLine("errors:  " + EngineHost.Exceptions.Count);
    }

    // Enemy activity, read from the game's objects after each frame: how far the enemies moved,
    // the bullets they fired, and the times the leader lost health or shield.
    static readonly Dictionary<GameObject, Vector3> _enemyAt = new Dictionary<GameObject, Vector3>();
    static readonly HashSet<Bullet> _enemyShots = new HashSet<Bullet>();
    static float _enemyTravel;
    static int _aliensHurt, _lastLife = -1;

    static void CountEnemyActivity()
    {
        foreach (GameObject enemy in GameObject.FindGameObjectsWithTag("Enemy"))
        {
            Vector3 was;
            if (_enemyAt.TryGetValue(enemy, out was)) _enemyTravel += Vector3.Distance(was, enemy.transform.position);
            _enemyAt[enemy] = enemy.transform.position;
        }
        GameObject stage = GameObject.Find("GameStage");
        if (stage != null)
            foreach (Bullet b in stage.GetComponentsInChildren<Bullet>())
                if (b.Source != null && b.Source.tag == "Enemy") _enemyShots.Add(b);
        GameObject leader = GameObject.FindGameObjectWithTag("Player");
        int life = leader != null ? leader.GetComponent<Entity>().GetHealth() + leader.GetComponent<Entity>().GetShield() : -1;
        if (_lastLife >= 0 && life >= 0 && life < _lastLife) _aliensHurt++;
        _lastLife = life;
    }
}
