/*
 * Declares the movement instructions and the kinds of things that can be seen.
 */
namespace Beetles
{
    public enum Instruction { Forward, TurnLeft, TurnRight, Nothing };
    public enum WhatCanSee { Nothing, Wall, Food, AcceptableBeetle, NonAcceptableBeetle};
}
