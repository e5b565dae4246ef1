using ConnectorLib.JSON;

namespace PriroTia
{
    /// <summary>
    /// Works out whether the game can take effects now and tells the app, while connected, when
    /// that changes or when asked to.
    /// </summary>
    public class GameStateManager
    {
        private readonly PriroTiaMod m_mod;
        private GameState? m_cached;
        private GameState? m_lastSent;

        public GameStateManager(PriroTiaMod mod)
        {
            m_mod = mod;
        }

        public void InvalidateStateCache()
        {
            m_cached = null;
        }

        public void UpdateGameState(bool force)
        {
            GameState state = m_cached ?? (m_cached = ReadState()).Value;
            if (!m_mod.ClientConnected)
            {
                // A new connection gets the state at once.
                m_lastSent = null;
                return;
            }

            if ((force || state != m_lastSent) && m_mod.Client.Send(new GameStateMessage(state)))
            {
                m_lastSent = state;
            }
        }

        private static GameState ReadState()
        {
            if (RS.IsLoading)
            {
                return GameState.Loading;
            }

            if (RS.IsPaused)
            {
                return GameState.Paused;
            }

            return RS.InGameLoop ? GameState.Ready : GameState.NotInGameLoop;
        }
    }
}
