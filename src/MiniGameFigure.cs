/*
 * Wraps a connected toy figure for mini-game use. Button queries are forwarded to the figure, and
 * the character config is resolved lazily through the toy and character databases. The normalised
 * accelerometer reading is turned into 2D steering, either as a unit-length joystick direction or
 * as a dead-zoned, sensitivity-scaled flight input.
 */
using UnityEngine;

public sealed class MiniGameFigure 
{
    const float DEAD_ZONE_SQR_MAGINTUDE = 0.04f;

    public readonly Figure figure;

    CharacterConfig _characterConfig;

    public MiniGameFigure(Figure _figure)
    {
        figure = _figure;
    }

    public CharacterConfig CharacterConfig
    {
        get
        {
            int configId;
            // The config is cached after the first successful lookup; while the lookup fails, each
            // access retries it and returns null.
            if (_characterConfig == null && GameCore.ToyDatabase.TryGetPlayerConfig(figure.FigureId, out configId))
            {
                _characterConfig = GameCore.CharacterDatabase.GetPlayer(configId);
            }

            return _characterConfig;
        }
    }

    public CharacterRace Race
    {
        get
        {
            if (CharacterConfig == null) return CharacterRace.None;
            return CharacterConfig.race;
        }
    }

    public bool IsButtonPressed(int index)
    {
        return figure.IsButtonPressed(index);
    }

    public bool IsButtonDown(int index)
    {
        return figure.IsButtonDown(index);
    }

    public bool IsButtonUp(int index)
    {
        return figure.IsButtonUp(index);
    }

   
    public Vector2 AccelerometerJoystickXY
    {
        get
        {
            var accelVec = figure.AccelerometerValue.normalized;
            Vector2 result;

            result.x = accelVec.x;
            // The joystick y comes from the accelerometer's z axis with its sign flipped.
            result.y = -accelVec.z;
            // The squared length 0.04 matches a length of 0.2. For example, x 0.1 and z -0.1 give
            // 0.02, which is inside the dead zone, so the result is zero. Anything outside is
            // rescaled to length 1, so this reading gives direction only.
            if (result.sqrMagnitude < DEAD_ZONE_SQR_MAGINTUDE)
            {
                return Vector2.zero;
            }
            result.Normalize();

            return result;
        }
    }

    Vector3 m_CalibrationVector;

    Vector3 GetAccelerometer()
    {
        return figure.AccelerometerValue.normalized;
    }

    public Vector2 FlightInput()
    {
        float DeadZone = MiniGameManager.ToyDeadZone;
        Vector3 accelVec = GetAccelerometer();
        // Each axis inside the dead zone is zeroed, and the rest is remapped to start at 0 at the
        // dead-zone edge. With a dead zone of 0.2, an x of 0.6 becomes (0.6 - 0.2) / 0.8 = 0.5.
        if (Mathf.Abs(accelVec.x) < DeadZone)
        {
            accelVec.x = 0;
        }
        else
        {
            if (accelVec.x < 0)
            {
                accelVec.x = (accelVec.x + DeadZone) / (1.0f - DeadZone);
            }
            else
            {
                accelVec.x = (accelVec.x - DeadZone) / (1.0f - DeadZone);
            }
        }
        if (Mathf.Abs(accelVec.y) < DeadZone)
        {
            accelVec.y = 0;
        }
        else
        {
            if (accelVec.y < 0)
            {
                accelVec.y = (accelVec.y + DeadZone) / (1.0f - DeadZone);
            }
            else
            {
                accelVec.y = (accelVec.y - DeadZone) / (1.0f - DeadZone);
            }
        }
        // Sensitivity is applied after the remap, then x and y are clamped to -1..1. The z
        // component is dropped when the Vector3 converts to the returned Vector2.
        accelVec *= MiniGameManager.ToySensitivity;
        accelVec.x = Mathf.Clamp(accelVec.x, -1.0f, 1.0f);
        accelVec.y = Mathf.Clamp(accelVec.y, -1.0f, 1.0f);

        return accelVec;
    }
}
