/*
 * Evaluates a single inspector-configured comparison against either the user's progress or a decor
 * object's state index, giving true or false. Check reads the chosen operand, parses the
 * right-hand value from the O1 text, and passes both to Calculate with the selected operator.
 */
using System;
using UnityEngine;
using Sirenix.OdinInspector;

public class MPCondition : MonoBehaviour
{
    public OperandVariable Operand1;
    public OperatorType Operator;
    [LabelText("Operand 1")]
    public string O1;
    /// <summary>
    /// Shown in the inspector only when the operand is DecorStateNum, the only case that reads it.
    /// </summary>
    [ShowIf("Operand1", OperandVariable.DecorStateNum)]
    public DecorMapObject DecorMapObject;

    [Button]
    public void DebugCheck()
    {
        Debug.Log(Check());
    }

    public bool Check()
    {
        switch (Operand1)
        {
            case OperandVariable.UserProgress:
                // Int32.Parse throws on non-numeric O1 text. Example: progress 5, Less, O1 "10"
                // gives 5 < 10, so true.
                return Calculate(Operator, App.User.Progress, Int32.Parse(O1));

            case OperandVariable.DecorStateNum:
                return Calculate(Operator, DecorMapObject.StateIndex, Int32.Parse(O1));
        }

        return false;
    }

    bool Calculate(OperatorType op, int op1, int op2)
    {
        switch (op)
        {
            case OperatorType.Less:
                return op1 < op2;

            case OperatorType.Equal:
                return op1 == op2;

            case OperatorType.Greater:
                return op1 > op2;

            default:
                // Reached only if an operator value is outside the three declared members.
                throw new ArgumentOutOfRangeException("op");
        }
    }

    public enum OperandVariable
    {
        UserProgress,
		DecorStateNum
    }

    public enum OperatorType
    {
        Less,   // <
        Equal,   // ==
        Greater   // >
    }
}
