/*
 * Drains every request the NetworkClient has queued and answers each with StartEffect's response,
 * then ticks each running timed effect and stops those whose seconds have run out. StartEffect
 * refuses unknown codes and refuses a timed effect whose code or conflicts clash with a running
 * one. A timed effect is registered only when its Start reports Success. Instant effects get only
 * their Start response.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ConnectorLib.JSON;
using PriroTia.Delegates.Effects;

namespace PriroTia
{
    /// <summary>
    /// Runs the requests the client received on the main thread: starts each effect, ticks the
    /// timed ones every frame and stops them once their duration has passed in unscaled time.
    /// </summary>
    public class Scheduler
    {
        private class RunningEffect
        {
            public Effect Effect;
            public EffectAttribute Info;
            public EffectRequest Request;
            public float SecondsLeft;
        }

        private readonly PriroTiaMod m_mod;
        private readonly NetworkClient m_client;
        private readonly List<RunningEffect> m_running = new List<RunningEffect>();

        public Scheduler(PriroTiaMod mod, NetworkClient client)
        {
            m_mod = mod;
            m_client = client;
        }

        public void Tick()
        {
            while (m_client.TryGetRequest(out EffectRequest request))
            {
                m_client.Send(StartEffect(request));
            }

            // Iterates a copy because finished entries are removed from m_running inside the loop.
            foreach (RunningEffect running in m_running.ToList())
            {
                EffectResponse update = Call(running, running.Effect.Tick);
                if (update != null)
                {
                    m_client.Send(update);
                }

                // Tick runs before the countdown, so an effect gets its last Tick in the frame it
                // expires. At 0.033 s a frame, a 10 s effect is ticked about 300 times before
                // Stop.
                running.SecondsLeft -= PriroTiaMod.DeltaTime;
                if (running.SecondsLeft <= 0f)
                {
                    m_running.Remove(running);
                    // A Stop that returns null or throws still sends a Finished response for the
                    // request.
                    m_client.Send(Call(running, running.Effect.Stop) ?? EffectResponse.Finished(running.Request.id));
                }
            }
        }

        /// <summary>Stops every running effect at once; each Finished response carries the message.</summary>
        public void StopAll(string message)
        {
            List<RunningEffect> running = m_running.ToList();
            // Cleared before any Stop runs, so a later Tick can't tick or stop these effects
            // again.
            m_running.Clear();
            foreach (RunningEffect effect in running)
            {
                EffectResponse response = Call(effect, effect.Effect.Stop) ?? EffectResponse.Finished(effect.Request.id);
                // Replaces any message that the effect's own Stop set, even with null.
                response.message = message;
                m_client.Send(response);
            }
        }

        private EffectResponse StartEffect(EffectRequest request)
        {
            // Dictionary lookups throw on a null key, so a missing code is checked first.
            if (request.code == null || !m_mod.EffectLoader.Effects.TryGetValue(request.code, out Effect effect))
            {
                return EffectResponse.Failure(request.id, $"{EffectNames.Describe(request.code)} isn't available in this game.");
            }

            // EffectLoader fills both dictionaries together, so a code found in Effects is also in
            // Attributes.
            EffectAttribute info = m_mod.EffectLoader.Attributes[request.code];
            if (info.Duration > 0f)
            {
                // Checked both ways: the new effect is blocked if it lists a running code, if a
                // running effect lists it, or if the same code already runs. Instant effects skip
                // this check.
                RunningEffect blocking = m_running.FirstOrDefault(r => r.Info.Code == info.Code
                    || info.Conflicts.Contains(r.Info.Code) || r.Info.Conflicts.Contains(info.Code));
                if (blocking != null)
                {
                    return EffectResponse.Retry(request.id, $"{EffectNames.Describe(blocking.Info.Code)} is already running.");
                }
            }

            EffectResponse response;
            try
            {
                response = effect.Start(request);
            }
            catch (Exception e)
            {
                m_mod.Logger.LogError($"PriroTia effect {request.code} failed to start: {e}");
                return EffectResponse.Failure(request.id, $"{EffectNames.Describe(request.code)} failed to start.");
            }

            // Failure, Retry or a null response from Start leaves nothing running.
            if (info.Duration > 0f && response?.status == EffectStatus.Success)
            {
                // Seconds become milliseconds, so 30 s gives 30000; the cast drops any fraction of
                // a millisecond.
                response.timeRemaining = (long)(info.Duration * 1000f);
                m_running.Add(new RunningEffect { Effect = effect, Info = info, Request = request, SecondsLeft = info.Duration });
            }

            return response;
        }

        /// <summary>A throwing Tick or Stop is logged, so the other effects still run.</summary>
        private EffectResponse Call(RunningEffect running, Func<EffectRequest, EffectResponse> step)
        {
            try
            {
                return step(running.Request);
            }
            catch (Exception e)
            {
                m_mod.Logger.LogError($"PriroTia effect {running.Info.Code} failed: {e}");
                return null;
            }
        }
    }
}
