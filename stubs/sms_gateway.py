"""Stand-in for the SMS gateway that NihSms posts to (Web.config SmsGatewayUrl).

It takes a form POST with `phone` and `msg`, appends the message as one JSON line
{"phone": ..., "msg": ..., "time": ...} to the outbox file, and answers the gateway's
result code 1 (sent).
Usage: sms_gateway.py HOST PORT OUTBOX_FILE
"""
import json
import sys
import time
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs


class Gateway(BaseHTTPRequestHandler):
    def do_POST(self):
        body = self.rfile.read(int(self.headers.get("Content-Length", 0))).decode("utf-8")
        form = parse_qs(body, keep_blank_values=True)
        message = {"phone": form.get("phone", [""])[0], "msg": form.get("msg", [""])[0], "time": time.strftime("%Y-%m-%d %H:%M:%S")}
        with open(OUTBOX, "a", encoding="utf-8") as outbox:
            outbox.write(json.dumps(message, ensure_ascii=False) + "\n")
        answer = b"1"
        self.send_response(200)
        self.send_header("Content-Type", "text/plain")
        self.send_header("Content-Length", str(len(answer)))
        self.end_headers()
        self.wfile.write(answer)


if __name__ == "__main__":
    host, port, OUTBOX = sys.argv[1], int(sys.argv[2]), sys.argv[3]
    ThreadingHTTPServer((host, port), Gateway).serve_forever()
