using Unity.Entities;

//物体手写组件
public struct GameStateComponent : IComponentData
{
    /// <summary>
    /// The default struct means zero kills, game not over and not paused.
    /// </summary>
    public int Kills;//杀敌数
    public bool GameOver;//是否Gameover
    public bool Paused;//是否暂停
}
