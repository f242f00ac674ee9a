/*
 * Simulates wind and air density. While wind is on, Update runs cycles: when a cycle ends,
 * Direction picks a target heading, Blow picks a target speed, rate and next cycle length, and
 * Gust may replace these with gust values. Between cycle ends, the current direction and speed
 * ease toward their targets, and windVelocity is rebuilt every frame. CalculateWindVelocity scales
 * that velocity by altitude, and CalculateAirDensity gives a density for any height.
 */
using UnityEngine;

public class Environment : Singleton<Environment>
{
    public bool _isWindy = false;
    public bool isWindy
    {
        get
        {
            return _isWindy;
        }

        set
        {
            _isWindy = value;
            // Turning wind off zeroes windVelocity, so callers stop seeing the last value.
            if (!_isWindy) windVelocity = Vector3.zero;
        }
    }

    public Transform windDirection;

    public Transform windMinDirection;
    public Transform windMaxDirection;

    public float windMinSpeed;
    public float windMaxSpeed;

    public float windMinGust;
    public float windMaxGust;

    public float windMinGustDuration;
    public float windMaxGustDuration;

    public float windMinGustChance;
    public float windMaxGustChance;

    public float windMinGustSpeedRate;
    public float windMaxGustSpeedRate;

    public float windMinUpdateTime;
    public float windMaxUpdateTime;
    
    public float windMinSpeedRate;
    public float windMaxSpeedRate;
    
    public float currentWindSpeed;
    public float desiredWindSpeed;
    private float windSpeedRate;

    public float windUpdateTime;
    public float desiredWindUpdateTime;
    private float windGustDuration;

    public bool isGusting = false;

    public Vector3 windVelocity = Vector3.zero;

    private Vector3 desiredWindDirection = Vector3.zero;
    private Vector3 currentWindDirection = Vector3.zero;

    void Start()
    {
        currentWindDirection = windMinDirection.forward;
        windDirection.localEulerAngles = new Vector3(0f, Random.Range(0, 360), 0f);
    }

    void Update()
    {
        if (isWindy)
        {
            windUpdateTime += Time.deltaTime;

            // A gust cycle lasts windGustDuration; otherwise it lasts desiredWindUpdateTime.
            float updateTime = (isGusting == true) ? windGustDuration : desiredWindUpdateTime;
            if (windUpdateTime >= updateTime)
            {
                // Gust runs last so that it can override the speed and rate Blow just chose.
                Direction();
                Blow();
                Gust();
                windUpdateTime = 0f;
            }

            updateTime = (isGusting == true) ? windGustDuration : desiredWindUpdateTime;
            // Each frame turns by the share of the remaining angle equal to the elapsed part of
            // the cycle: with 30 degrees left and the cycle half done, it turns 15 degrees.
            currentWindDirection = Vector3.RotateTowards(currentWindDirection, desiredWindDirection, Vector3.Angle(currentWindDirection, desiredWindDirection) * Mathf.Deg2Rad * (windUpdateTime / updateTime), 1f);
            // Eases toward the target speed: with a rate of 2 and a deltaTime of 0.02, 4% of the
            // gap closes this frame.
            currentWindSpeed += (desiredWindSpeed - currentWindSpeed) * windSpeedRate * Time.deltaTime;
            windVelocity = currentWindDirection.normalized * currentWindSpeed;
        }
    }

    void LateUpdate()
    {
        Debug.DrawRay(transform.position, windMinDirection.forward, Color.cyan);
        Debug.DrawRay(transform.position, windMaxDirection.forward, Color.cyan);
        Debug.DrawRay(transform.position, currentWindDirection * 2f, Color.yellow);
        Debug.DrawRay(transform.position, desiredWindDirection, Color.blue);

        Debug.DrawRay(transform.position, windVelocity, Color.yellow);
    }

    void Direction()
    {
        // Picks a random heading between the min and max directions by turning min toward max by a
        // random share of the angle between them.
        desiredWindDirection = Vector3.RotateTowards(windMinDirection.forward, windMaxDirection.forward, Random.Range(0f, Vector3.Angle(windMinDirection.forward, windMaxDirection.forward) * Mathf.Deg2Rad), 1f);
    }

    void Blow()
    {
        desiredWindSpeed = Random.Range(windMinSpeed, windMaxSpeed);
        windUpdateTime = Random.Range(windMinUpdateTime, windMaxUpdateTime);
        windSpeedRate = Random.Range(windMinSpeedRate, windMaxSpeedRate);
        this.desiredWindUpdateTime = Random.Range(windMinUpdateTime, windMaxUpdateTime);
    }

    void Gust()
    {
        this.isGusting = false;
        float gustChance = Random.Range(windMinGustChance, windMaxGustChance);
        // The chance is read as a percentage: a chance of 10 beats a 0 to 100 roll about one cycle
        // in ten.
        float gustRoll = Random.Range(0f, 100f);
        if (gustRoll < gustChance)
        {
            desiredWindSpeed = Random.Range(windMinGust, windMaxGust);
            windGustDuration = Random.Range(windMinGustDuration, windMaxGustDuration);
            windSpeedRate = Random.Range(windMinGustSpeedRate, windMaxGustSpeedRate);
            this.isGusting = true;
        }
    }

    /// <summary>
    /// Barometric formula for the lower atmosphere. It uses sea-level pressure in kPa, sea-level
    /// temperature in kelvin, a lapse rate in K/m, the gas constant and the molar mass of air, with
    /// g taken from Physics. Below 0 or from 12000 upward it returns 1.
    /// </summary>
    public float CalculateAirDensity(Vector3 position)
    {
        float altitude = position.y;

        float airDensity = 1f;
        if (altitude > 0f && altitude < 12000f)
        {
            float p0 = 101.325f;
            float T0 = 288.15f;
            float g = -Physics.gravity.y;
            float L = 0.0065f;
            float R = 8.31447f;
            float M = 0.0289644f;

            float T = T0 - L * (altitude);
            float p = p0 * Mathf.Pow(1f - (L * altitude / T0), (g * M) / (R * L));
            float rho = (p * M) / (R * T);
            // Pressure is in kPa, so the extra 1000 gives kg/m³. At altitude 0 inside the range,
            // 101.325·0.0289644/(8.31447·288.15) ≈ 0.001225, which becomes about 1.225.
            airDensity = T != 0f ? (rho * 1000f) : 0f;
        }

        return airDensity;
    }

    public Vector3 CalculateWindVelocity(Vector3 position)
    {
        // Wind is 25% at ground level and gains 75% per 1000 m: full strength at 1000 m, and 7.75
        // times at the 10000 m clamp.
        float clampedAltitude = Mathf.Clamp(position.y, 0, 10000f);

        float adjustedMagnitude = (windVelocity.magnitude * 0.25f) + (windVelocity.magnitude * 0.75f * (clampedAltitude / 1000f));

        return windVelocity.normalized * adjustedMagnitude;
    }
}
