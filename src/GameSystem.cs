using Unity.Entities;

/// <summary>
/// A system of the game: idle before the game state exists and while the game is paused or over.
/// </summary>
public abstract class GameSystem : ComponentSystem
{
    protected override void OnUpdate()
    {
        if (GameManager.gameState.IsCreated && !GameManager.gameState[0].Paused && !GameManager.gameState[0].GameOver)
        {
            OnGameUpdate();
        }
    }

    protected abstract void OnGameUpdate();
}
