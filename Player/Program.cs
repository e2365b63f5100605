using System;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// The start: does Unity's part and no more. It builds each scene's root objects when the scene
/// loads, presses the character screen's Play for an endless run with character 0, and advances
/// the game for a fixed span of game time with scripted keys (walk, jump), then prints a summary
/// read from the game's objects. Usage: dotnet run --project Player [seconds]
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
        // quarter second every two seconds.
        float direction = 1, lastX = 0, checkAt = 1;
        for (float t = 0; t < seconds; t += Step)
        {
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
            Input.SetKey(KeyCode.Space, t % 2f < 0.25f);
            EngineHost.Step(Step);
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
        GameObject[] enemies = GameObject.FindGameObjectsWithTag("Enemy");
        Console.WriteLine("enemies: " + enemies.Length + " about, " + enemies.Count(e => e.GetComponent<Entity>().GetHealth() < e.GetComponent<Entity>().health)
            + " hurt, " + AchievementManager.Instance.GetAchievements()["Eliminate"].progress + " killed");
        Console.WriteLine("errors:  " + EngineHost.Exceptions.Count);
    }
}
