#define PROTECT_VALUE

using System;
using UnityEngine;

/// <summary>
/// 속임수에 안넘어감. 완벽하진않지만 이정도만 해줘도 대부분 속지않는다..지만 그냥지나쳐
/// </summary>
public struct GenuineFloat
{
    // 값 및 가짜 값, 0인 경우에는 값을 넣어주지않았다.
    float _valueTrap, _valueOriginal;

    /// <summary>
    /// Stores two copies offset by ±137. For example, 5 is stored as 142 and -132.
    /// </summary>
    void SetFloatValue(float original)
    {
        // 공간분리
        _valueOriginal = original + (137f);
        _valueTrap = original - (137f);
    }

    float GetFloatValue()
    {
        // 값이 비어있으면 그대로 벗겨냄
        if (_valueTrap == 0 && _valueOriginal == 0)
        {
            return 0f;
        }

        float value = _valueTrap + (137f);
        float value2 = value - (_valueOriginal - (137f));

        // 검사함수 (허용오차는 값 크기에 따른 float 간격을 반영)
        float tolerance = Math.Max(0.1f, (Math.Abs(_valueTrap) + Math.Abs(_valueOriginal)) * 2.3841858E-07f);
        if (value2 < -tolerance || value2 > tolerance)
        {
            Debug.Log("float Hacking!!!!! " + value + " != " + (_valueOriginal - (137f)));
            Debug.Log("StackTrace: " + System.Environment.StackTrace);
            Application.Quit();
        }

        return value;
    }

    public override string ToString()
    {
        return string.Empty + GetFloatValue();
    }

    public static implicit operator GenuineFloat(float value)
    {
        GenuineFloat tmp;
        // A struct local must be fully assigned before an instance method can be called on it.
        tmp._valueTrap = tmp._valueOriginal = 0;
        tmp.SetFloatValue(value);
        return tmp;
    }

    public static implicit operator float(GenuineFloat value)
    {
        return value.GetFloatValue();
    }

    public static explicit operator int(GenuineFloat value)
    {
        return (int)(value.GetFloatValue());
    }
}
