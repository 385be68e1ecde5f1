/*
 * Keeps a single scene-wide manager that owns the HUD, pause and game-over panels and mirrors game
 * state into a static one-element NativeArray of GameStateComponent. Start creates an ECS entity
 * with that component and copies its initial value into the array. SetGameOver and TogglePause
 * change a copy of the element and write it back, while Update reads Kills from it each frame to
 * refresh the HUD. After game over, Escape quits and Fire1 rebuilds the ECS worlds and reloads the
 * scene.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;
using Unity.Entities;
using Unity.Collections;
using UnityEngine.UI;

public class GameManager : MonoBehaviour
{
    public static GameManager instance;
    /// <summary>
    /// Allocated in Start and released in OnDestroy, so it holds valid memory only between those
    /// two calls.
    /// </summary>
    public static NativeArray<GameStateComponent> gameState;
    public bool isGameOver = false;
    public bool isPaused = false;
    public GameObject gameOverPanel;
    public GameObject pausePanel;
    public GameObject HUD;
    public int kills;
    private Text killsText;

    EntityManager entityManager;
    Entity gameStateEntity;

    public void UpdateKills(int _kills) {
        if (kills != _kills) {
            kills = _kills;
            // The text is rebuilt only when the count changes, not every frame.
            killsText.text = "KILLS: " + kills;
        }
    }

    void Awake()
    {
        // The first instance to wake becomes the shared one; any later copy destroys its own
        // GameObject.
        if(instance == null)
        {
            instance = this;    
        }
        else
        {
            Destroy(gameObject);
        }

    }

    private void Start()
    {
        // Expects the Text on the first child of the HUD's first child.
        killsText = HUD.transform.GetChild(0).GetChild(0).GetComponent<Text>();

        entityManager = World.DefaultGameObjectInjectionWorld.EntityManager;

        gameStateEntity = entityManager.CreateEntity(typeof(GameStateComponent));

        gameState = new NativeArray<GameStateComponent>(1, Allocator.Persistent);
        // Copies the entity's default component value; from here on this class writes only to the
        // array.
        gameState[0] = entityManager.GetComponentData<GameStateComponent>(gameStateEntity);
    }

    public void SetGameOver()
    {
        // Indexing the NativeArray returns a copy of the struct, so the field is set on tempState
        // and written back.
        GameStateComponent tempState = gameState[0];
        isGameOver = true;
        tempState.GameOver = true;
        gameState[0] = tempState;
        gameOverPanel.SetActive(true);
        HUD.SetActive(false);
        gameOverPanel.transform.GetChild(1).GetComponent<Text>().text = "You killed " + kills + " zombies!!";
    }

    public void TogglePause()
    {
        // Once the game is over, pausing and unpausing are ignored.
        if (isGameOver)
            return;

        GameStateComponent tempState = gameState[0];
        if (isPaused) 
        {
            isPaused = false;
            tempState.Paused = false;
            gameState[0] = tempState;
            HUD.SetActive(true);
        }
        else 
        {
            isPaused = true;
            tempState.Paused = true;
            gameState[0] = tempState;
            HUD.SetActive(false);
        }
        
        // The panel flips from its own active state, so it matches isPaused only if it starts
        // hidden while unpaused.
        pausePanel.SetActive(!pausePanel.activeSelf);
    }

    private void Update()
    {
        // Nothing in this class writes Kills; the HUD shows whatever value the array holds.
        UpdateKills(gameState[0].Kills);

        if (!isGameOver)
        {
            if (Input.GetKeyDown(KeyCode.P) || Input.GetKeyDown(KeyCode.Escape)) 
            {
                TogglePause();
            }
        }
        else 
        {
            if (Input.GetKeyDown(KeyCode.Escape)) 
            {
                Application.Quit();
            }

            if (Input.GetButtonDown("Fire1")) 
            {
                StartCoroutine(ResetWorld());
            }
        }

        
    }

    IEnumerator ResetWorld() 
    {
        // Defers the teardown until this frame's rendering has finished.
        yield return new WaitForEndOfFrame();
        World.DisposeAllWorlds();
        SceneManager.LoadScene(@"KreepAlive", LoadSceneMode.Single);
        DefaultWorldInitialization.Initialize("Default World", false);
    }

    private void OnDestroy()
    {
        // Persistent allocations are not freed automatically and must be disposed explicitly.
        gameState.Dispose();
    }
}
