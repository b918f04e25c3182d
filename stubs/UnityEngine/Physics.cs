// Stand-in for the Unity engine (UnityEngine): orthographic Camera, Physics2D point queries, 2D box colliders.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    // An orthographic camera at its transform's position; the screen is Screen.width x Screen.height pixels.
    public class Camera : Behaviour
    {
        public float orthographicSize = 5f;

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            float unitsPerPixel = orthographicSize / (Screen.height / 2f);
            Vector3 camPos = transform.position;
            return new Vector3(
                camPos.x + (position.x - Screen.width / 2f) * unitsPerPixel,
                camPos.y + (position.y - Screen.height / 2f) * unitsPerPixel,
                camPos.z + position.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            float pixelsPerUnit = (Screen.height / 2f) / orthographicSize;
            Vector3 camPos = transform.position;
            return new Vector3(
                Screen.width / 2f + (position.x - camPos.x) * pixelsPerUnit,
                Screen.height / 2f + (position.y - camPos.y) * pixelsPerUnit,
                position.z - camPos.z);
        }
    }

    public class Collider2D : Behaviour
    {
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = Vector2.one;
        public Vector2 offset = Vector2.zero;

        // Whether the world box (size x |lossyScale| around position + offset x lossyScale) holds the point.
        public bool OverlapPoint(Vector2 point)
        {
            Vector3 scale = transform.lossyScale;
            Vector3 pos = transform.position;
            float cx = pos.x + offset.x * scale.x;
            float cy = pos.y + offset.y * scale.y;
            float halfW = size.x * Math.Abs(scale.x) / 2f;
            float halfH = size.y * Math.Abs(scale.y) / 2f;
            return Math.Abs(point.x - cx) <= halfW && Math.Abs(point.y - cy) <= halfH;
        }
    }

    public static class Physics2D
    {
        // Enabled box colliders on active objects that hold the point, in order of increasing z (as Unity).
        public static Collider2D[] OverlapPointAll(Vector2 point)
        {
            List<Collider2D> hits = new List<Collider2D>();
            foreach (BoxCollider2D box in Object.FindObjectsOfType<BoxCollider2D>())
            {
                if (box.enabled && box.OverlapPoint(point))
                {
                    hits.Add(box);
                }
            }
            return hits.OrderBy(c => c.transform.position.z).ToArray();
        }
    }
}
