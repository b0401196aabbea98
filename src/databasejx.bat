#!/bin/sh
sqlite3 app.dll < databasejx.sql
