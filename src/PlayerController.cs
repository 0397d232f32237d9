/*
 * Drives the player character: it ticks its behavior tree each frame while visible, picks random
 * tagged map points, and speaks at points whose MPAction is Speech. It subscribes to
 * App.OnDecorRestoreComplete in Start and unsubscribes in OnDestroy, and SetActiveBehaviorTree
 * starts or terminates the tree.
 */
using System.Linq;
using BTAI;
using Common;
using DG.Tweening;
using ListExtensions;
using UnityEngine;

public class PlayerController : Character {
    Root m_AI;

    GameObject m_PrevPoint;
    
    bool m_IsBehaviorTreeActive = false;
    
    protected override void Start() {
        base.Start();
        App.OnDecorRestoreComplete += OnDecorDone;
    }

    void OnDestroy() {
        App.OnDecorRestoreComplete -= OnDecorDone;
    }

    protected override void Update() {
        base.Update();
        if (m_AI != null && IsVisible) {
            m_AI.Tick(); 
        }
    }

    void MoveToRandomPoint() {
        var goList = GameObject.FindGameObjectsWithTag("MapPoint").ToList();
        for (var i = 0; i < goList.Count; i++) {
            var conditions = goList[i].GetComponents<MPCondition>();
            for (var index = 0; index < conditions.Length; index++) {
                var condition = conditions[index];
                // A point is dropped as soon as one of its MPCondition components fails; stepping
                // i back keeps the element that shifted into its slot from being skipped.
                if (!condition.Check()) {
                    goList.RemoveAt(i);
                    i--;
                    break;
                }
            }
        }
        
        // Excluding the previous point prevents picking the same point twice in a row.
        if (m_PrevPoint != null) { goList.Remove(m_PrevPoint); }
        
        m_PrevPoint = goList.GetRandom();
    }
    
    void PointAction() {
        // m_PrevPoint must already be set by MoveToRandomPoint, or GetComponent is called on null.
        var action = m_PrevPoint.GetComponent<MPAction>();
        if (action != null && action.Action == MPAction.ActionType.Speech) { Say(
            App.Translate(action.Argument), 2f
            ); }
    }

    void OnDecorDone(string decorID) {
    }

    public void SetActiveBehaviorTree(bool value) {
        Debug.Log("SetActiveBehaviorTree" + value);
        if (m_IsBehaviorTreeActive == value) { return; }
        
        if (value) { BehaviorTreeMoveAndCommentDecorMapObjects(); }
        else if (m_AI != null) { m_AI.isTerminated = true;}
        
        // The early return guarantees value differs from the flag, so flipping it stores value.
        m_IsBehaviorTreeActive = !m_IsBehaviorTreeActive;
    }
    
    void BehaviorTreeMoveAndCommentDecorMapObjects() {
    }
}
