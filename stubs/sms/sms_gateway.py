#!/usr/bin/env python3
"""A stand-in for the bulk-SMS gateway that SMSHandler (src/SMSHandler.cs) posts to. Nothing is sent anywhere:
each accepted message is appended as one JSON line to the output file, where tests can read it.

Run:  python3 stubs/sms/sms_gateway.py [port=8091] [output=run/sms.jsonl]   (listens on 127.0.0.1 only)

POST /sms/send, JSON body: {"apikey", "username", "senderid", "mobile", "message"}
  ("mobile" may hold several numbers separated by commas: one reply entry and one line each).
Accepted -> HTTP 200 {"responses": [{"response-code": 200, "response-description": "Success",
                                     "mobile", "messageid", "networkid"}, ...]}
  and per recipient a line {"mobile", "message", "senderid", "username", "messageid", "time"} in the output file.
A field missing or empty -> HTTP 200 {"response-code": 1003, "response-description": "Missing <field>"} (no
"responses", nothing recorded). A body that is not a JSON object -> HTTP 400 with code 1001. Another path -> 404.
"""
import json
import os
import sys
import threading
import uuid
from datetime import datetime
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

PORT = int(sys.argv[1]) if len(sys.argv) > 1 else 8091
OUTPUT = sys.argv[2] if len(sys.argv) > 2 else "run/sms.jsonl"
FIELDS = ("apikey", "username", "senderid", "mobile", "message")
lock = threading.Lock()


class Gateway(BaseHTTPRequestHandler):
    def reply(self, status, body):
        data = json.dumps(body).encode()
        self.send_response(status)
        self.send_header("Content-Type", "application/json")
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def do_POST(self):
        if self.path.rstrip("/") != "/sms/send":
            return self.reply(404, {"response-code": 1004, "response-description": "Not found"})
        try:
            req = json.loads(self.rfile.read(int(self.headers.get("Content-Length") or 0)) or b"null")
            if not isinstance(req, dict):
                raise ValueError
        except ValueError:
            return self.reply(400, {"response-code": 1001, "response-description": "Invalid JSON body"})
        for field in FIELDS:
            if not str(req.get(field) or "").strip():
                return self.reply(200, {"response-code": 1003, "response-description": "Missing " + field})
        responses = []
        with lock, open(OUTPUT, "a", encoding="utf-8") as out:
            for mobile in (m.strip() for m in str(req["mobile"]).split(",") if m.strip()):
                messageid = uuid.uuid4().hex
                out.write(json.dumps({"mobile": mobile, "message": req["message"], "senderid": req["senderid"],
                                      "username": req["username"], "messageid": messageid,
                                      "time": datetime.now().isoformat(timespec="seconds")}) + "\n")
                responses.append({"response-code": 200, "response-description": "Success", "mobile": mobile,
                                  "messageid": messageid, "networkid": "1"})
        self.reply(200, {"responses": responses})


if __name__ == "__main__":
    os.makedirs(os.path.dirname(OUTPUT) or ".", exist_ok=True)
    print("SMS gateway stand-in on http://127.0.0.1:%d/sms/send -> %s" % (PORT, OUTPUT), flush=True)
    ThreadingHTTPServer(("127.0.0.1", PORT), Gateway).serve_forever()
