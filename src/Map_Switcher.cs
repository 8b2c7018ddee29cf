/*
 * Swaps lights and particle effects between two sets when rain starts. Awake caches each entry's
 * starting light intensity or particle emission rate and puts TurnOn entries into their off state.
 * Start and OnDestroy register and unregister OnRainStart on the rain event. Each weather change
 * flips condition: TurnOn entries follow !condition and TurnOff entries follow condition, with
 * lights faded by Lerp_Light over the given duration and particle emission switched at once.
 * During a fade, the light's Map_DayNight_AdditionalLight is put in Override so its distance logic
 * leaves the intensity alone.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityAtoms.BaseAtoms;
using UnityEngine;

public class Map_Switcher : MonoBehaviour
{
    public List<Switcher> contentC = new List<Switcher>();
    [SerializeField] private  VoidEvent rainStartEvent; 
    public enum SwitchType {
        TurnOn, TurnOff
    }
    /// <summary>
    /// One managed object; storeValue holds the light intensity or particle emission rate read in
    /// Awake.
    /// </summary>
    [System.Serializable] public class Switcher
    {
        public SwitchType type;
        public GameObject gameObject;
        public float storeValue { get; set; }
    }

    /// <summary>
    /// True means TurnOff entries are on and TurnOn entries are off, the state Awake sets up; the
    /// first rain event makes it false.
    /// </summary>
    private bool condition = true;
    private bool lerping;

    private void Awake()
    {
        contentC.ForEach(c =>
        {
            //Cache Value
            if (c.gameObject.TryGetComponent(out Light light))
            {
                // Cached before zeroing, so a later fade-in can restore the authored intensity.
                c.storeValue = light.intensity;
                switch (c.type)
                {
                    case SwitchType.TurnOn:
                        light.intensity = 0;
                        break;
                }
            }
            else if (c.gameObject.TryGetComponent(out ParticleSystem particle))
            {
                c.storeValue = particle.emission.rateOverTime.constant;
                switch (c.type)
                {
                    case SwitchType.TurnOn:
                        var em = particle.emission;
                        em.enabled = false;
                        // GetComponentsInChildren also returns the object's own ParticleSystem, so
                        // this disables the root along with its children.
                        GetParticleChildren(c.gameObject).ForEach(par =>
                        {
                            var emP = par.emission;
                            emP.enabled = false;
                        });
                        break;
                }
            }
        });
    }

    private void Start()
    {
        rainStartEvent.Register(OnRainStart);
    }

    private void OnDestroy()
    {
        rainStartEvent.Unregister(OnRainStart);
    }

    private void OnRainStart()
    {
        // The fade lasts one second.
        OnWeatherChange(1);
    }

    /// <summary>
    /// Ignored while a fade is running; lerping clears when a Lerp_Light coroutine finishes,
    /// or at once when no entry has a light.
    /// </summary>
    void OnWeatherChange(float duration)
    {
        if (!lerping)
        {
            lerping = true;
            // With condition false after the first call, TurnOn lights fade up to storeValue and
            // TurnOff lights fade to 0; the next call reverses this.
            condition = !condition;
            contentC.ForEach(c =>
            {
                switch (c.type)
                {
                    //If condition = false, then TurnOn is true;
                    case SwitchType.TurnOn:
                        if(c.gameObject.TryGetComponent(out Light light))
                        {
                            if (!condition) StartCoroutine(Lerp_Light(light, c.storeValue, duration));
                            else StartCoroutine(Lerp_Light(light, 0, duration));
                        }
                        if (c.gameObject.TryGetComponent(out ParticleSystem particle))
                        {
                            var em = particle.emission;
                            em.enabled = !condition;
                            GetParticleChildren(c.gameObject).ForEach(par =>
                            {
                                var emP = par.emission;
                                emP.enabled = !condition;
                            });
                        }
                        break;
                    
                    case SwitchType.TurnOff:
                        if(c.gameObject.TryGetComponent(out Light light2))
                        {
                            if (condition) StartCoroutine(Lerp_Light(light2, c.storeValue, duration));
                            else StartCoroutine(Lerp_Light(light2, 0, duration));
                        }
                        if (c.gameObject.TryGetComponent(out ParticleSystem particle2))
                        {
                            var em = particle2.emission;
                            em.enabled = condition;
                            GetParticleChildren(c.gameObject).ForEach(par =>
                            {
                                var emP = par.emission;
                                emP.enabled = condition;
                            });
                        }
                        break;
                }
            });
            // With no light present, no coroutine runs to clear lerping, so it is cleared here.
            if (!contentC.Any(c => c.gameObject.GetComponent<Light>() != null)) lerping = false;
        }
    }

    List<ParticleSystem> GetParticleChildren(GameObject gameObject)
    {
        return (gameObject.GetComponentsInChildren<ParticleSystem>().Length == 0 ? null : 
            gameObject.GetComponentsInChildren<ParticleSystem>()).ToList();
    }

    /// <summary>
    /// Fades from the light's current intensity to endValue. With duration 1 and 0.25 s frames, t
    /// runs 0, 0.25, 0.5 and 0.75, and then the end value is set. A zero or negative duration skips
    /// the loop and sets the end value at once.
    /// </summary>
    IEnumerator Lerp_Light(Light light, float endValue, float duration)
    {
        float timeElapsed = 0;
        float startValue = light.intensity;
        while (timeElapsed < duration)
        {
            if (light.gameObject.TryGetComponent(out Map_DayNight_AdditionalLight _DAL))
            {
                // Set every frame, so the day/night component stays overridden for the whole fade.
                _DAL.Override = true;
            }
            light.intensity = Mathf.Lerp(startValue, endValue, timeElapsed / duration);
            timeElapsed += Time.deltaTime;
            yield return null;
        }
        light.intensity = endValue;
        if (light.gameObject.TryGetComponent(out Map_DayNight_AdditionalLight dal)) dal.Override = false;
        // Cleared by whichever coroutine finishes; all fades of one change share the same
        // duration.
        lerping = false;
    }
}
