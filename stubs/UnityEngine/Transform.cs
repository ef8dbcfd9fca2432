// Stand-in for the engine's UnityEngine.Transform: the parent/children tree and local position,
// rotation and scale, with world values worked out through the parent chain's matrices.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal Vector3 m_LocalPosition = Vector3.zero;
        internal Quaternion m_LocalRotation = Quaternion.identity;
        internal Vector3 m_LocalScale = Vector3.one;
        internal Transform m_Parent;
        internal readonly List<Transform> m_Children = new List<Transform>();

        public Vector3 localPosition
        {
            get { return m_LocalPosition; }
            set { m_LocalPosition = value; }
        }

        public Quaternion localRotation
        {
            get { return m_LocalRotation; }
            set { m_LocalRotation = value; }
        }

        public Vector3 localScale
        {
            get { return m_LocalScale; }
            set { m_LocalScale = value; }
        }

        public Vector3 localEulerAngles
        {
            get { return m_LocalRotation.eulerAngles; }
            set { localRotation = Quaternion.Euler(value); }
        }

        public Vector3 position
        {
            get { return m_Parent == null ? m_LocalPosition : m_Parent.localToWorldMatrix.MultiplyPoint3x4(m_LocalPosition); }
            set { localPosition = m_Parent == null ? value : m_Parent.worldToLocalMatrix.MultiplyPoint3x4(value); }
        }

        public Quaternion rotation
        {
            get { return m_Parent == null ? m_LocalRotation : m_Parent.rotation * m_LocalRotation; }
            set { localRotation = m_Parent == null ? value : Quaternion.Inverse(m_Parent.rotation) * value; }
        }

        public Vector3 eulerAngles
        {
            // Only a setter here. In Unity, eulerAngles can also be read and gives the world
            // rotation as Euler angles.
            set { rotation = Quaternion.Euler(value); }
        }

        // The scale part of the world matrix once its rotation is taken out.
        public Vector3 lossyScale
        {
            get
            {
                if (m_Parent == null)
                    return m_LocalScale;
                Matrix4x4 m = Matrix4x4.TRS(Vector3.zero, Quaternion.Inverse(rotation), Vector3.one) * localToWorldMatrix;
                return new Vector3(m[0, 0], m[1, 1], m[2, 2]);
            }
        }

        public Matrix4x4 localToWorldMatrix
        {
            get
            {
                Matrix4x4 local = Matrix4x4.TRS(m_LocalPosition, m_LocalRotation, m_LocalScale);
                return m_Parent == null ? local : m_Parent.localToWorldMatrix * local;
            }
        }

        public Matrix4x4 worldToLocalMatrix
        {
            get { return localToWorldMatrix.inverse; }
        }

        public Vector3 forward
        {
            get { return rotation * Vector3.forward; }
        }

        // Nothing here watches for changes.
        public bool hasChanged
        {
            set { }
        }

        // Setting the parent keeps the world position, rotation and (as far as it can) scale.
        public Transform parent
        {
            get { return m_Parent; }
            set { SetParent(value, true); }
        }

        /// <summary>
        /// Internal here with a single overload. Unity's SetParent is public and also has a
        /// one-argument form that keeps the world position.
        /// </summary>
        internal void SetParent(Transform newParent, bool worldPositionStays)
        {
            if ((object)newParent == m_Parent)
                return;
            if (newParent != null && newParent.IsChildOf(this))
            {
                Debug.LogError("Can't set the parent of '" + name + "' to one of its own children.");
                return;
            }
            Vector3 worldPosition = position;
            Quaternion worldRotation = rotation;
            Vector3 worldScale = lossyScale;
            bool wasActive = m_GameObject.activeInHierarchy;

            if (m_Parent != null)
                m_Parent.m_Children.Remove(this);
            m_Parent = newParent;
            if (newParent != null)
                newParent.m_Children.Add(this);

            if (worldPositionStays)
            {
                position = worldPosition;
                rotation = worldRotation;
                Vector3 s = newParent == null ? Vector3.one : newParent.lossyScale;
                localScale = new Vector3(s.x != 0f ? worldScale.x / s.x : worldScale.x,
                    s.y != 0f ? worldScale.y / s.y : worldScale.y,
                    s.z != 0f ? worldScale.z / s.z : worldScale.z);
            }

            bool isActive = m_GameObject.activeInHierarchy;
            if (!wasActive && isActive)
                Messages.Activate(m_GameObject);
            else if (wasActive && !isActive)
                Messages.Deactivate(m_GameObject);
        }

        public int childCount
        {
            get { return m_Children.Count; }
        }

        public Transform GetChild(int index)
        {
            // An index out of range throws the list's ArgumentOutOfRangeException here. Unity
            // throws a UnityException instead.
            return m_Children[index];
        }

        // Enumerates a copy of the children, so a loop may move or destroy them.
        public IEnumerator GetEnumerator()
        {
            // Unity's enumerator walks the live child list by index, so there, moving or
            // destroying children during a loop can skip some.
            return m_Children.ToArray().GetEnumerator();
        }

        public bool IsChildOf(Transform parent)
        {
            for (Transform t = this; t != null; t = t.m_Parent)
            {
                if ((object)t == parent)
                    return true;
            }
            return false;
        }

        // A child by name, or a path of child names separated by '/'.
        public Transform Find(string name)
        {
            Transform t = this;
            foreach (string part in name.Split('/'))
            {
                Transform found = null;
                foreach (Transform child in t.m_Children)
                {
                    if (child.name == part)
                    {
                        found = child;
                        break;
                    }
                }
                if (found == null)
                    return null;
                t = found;
            }
            return t;
        }

        public Transform FindChild(string name)
        {
            return Find(name);
        }

        public Vector3 TransformPoint(Vector3 position)
        {
            return localToWorldMatrix.MultiplyPoint3x4(position);
        }

        public Vector3 InverseTransformPoint(Vector3 position)
        {
            return worldToLocalMatrix.MultiplyPoint3x4(position);
        }

        public Vector3 InverseTransformDirection(Vector3 direction)
        {
            return Quaternion.Inverse(rotation) * direction;
        }

        public void Rotate(Vector3 eulerAngles, Space relativeTo = Space.Self)
        {
            Quaternion q = Quaternion.Euler(eulerAngles);
            if (relativeTo == Space.Self)
                localRotation = m_LocalRotation * q;
            else
                rotation = q * rotation;
        }

        public void Rotate(Vector3 axis, float angle, Space relativeTo = Space.Self)
        {
            Quaternion q = Quaternion.AngleAxis(angle, axis);
            if (relativeTo == Space.Self)
                localRotation = m_LocalRotation * q;
            else
                rotation = q * rotation;
        }

        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            Quaternion q = Quaternion.AngleAxis(angle, axis);
            position = point + q * (position - point);
            rotation = q * rotation;
        }

        public void LookAt(Vector3 worldPosition)
        {
            LookAt(worldPosition, Vector3.up);
        }

        public void LookAt(Vector3 worldPosition, Vector3 worldUp)
        {
            Vector3 direction = worldPosition - position;
            if (direction != Vector3.zero)
                rotation = Quaternion.LookRotation(direction, worldUp);
        }
    }
}
