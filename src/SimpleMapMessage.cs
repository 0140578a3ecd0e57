/*
 * Maps tile positions to messages: three inspector lists give, by index, each message's rectangle
 * origin, size and text. GetSimpleMessageByTilePosition returns the first message whose rectangle
 * contains the tile's x and y, ignoring z, or null if none does, and it throws if the lists differ
 * in length.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

// ステージ上のとあるマスに何かアクションを起こす感じのメッセージ
public class SimpleMapMessage : MonoBehaviour {

    public List<Vector2Int> messagePositionList = new List<Vector2Int>();
    public List<Vector2Int> messageSizeList = new List<Vector2Int>();
    public List<string> messageList = new List<string>();
	public string GetSimpleMessageByTilePosition(Vector3Int pos) {
        if (messageList.Count != messagePositionList.Count || messageList.Count != messageSizeList.Count) {
            throw new Exception("簡易メッセージの数とメッセージ座標の数が一致していません。");
        }
        var length = messageList.Count;
        for (int i = 0; i < length; i++) {
            var messagePosition = messagePositionList[i];
            var messageSize = messageSizeList[i];
            // A size of zero or less counts as one tile, e.g. origin (2,3) with size (0,2) covers
            // x 2 and y 3 to 4; only the local copy changes, not the list.
            if (messageSize.x <= 0) {
                messageSize.x = 1;
            }
            if (messageSize.y <= 0) {
                messageSize.y = 1;
            }
            if (messagePosition.x <= pos.x && pos.x < messagePosition.x + messageSize.x && messagePosition.y <= pos.y && pos.y < messagePosition.y + messageSize.y) {
                return messageList[i];
            }
        }
		return null;
    }
    // Start is called before the first frame update
    void Start() {

    }

    // Update is called once per frame
    void Update() {

    }
}
